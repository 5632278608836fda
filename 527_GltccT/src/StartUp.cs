/*
 * Runs a period-by-period financial report. A filter window collects a start date, a period kind
 * and a period count. A stored procedure then returns the detail rows and a list of period
 * columns, and a grid shows them with columns built from a field-list string. Show drives the flow
 * and must run first, and GenSql turns the filter row and the filter window's controls into
 * cmdQuery, which Ctrl+R reuses to reload. F5 opens a per-account ledger drill-down, F7 prints the
 * rows flagged in_ck = 1, and grid events set bold rows and lock amount cells unless the row's
 * kind is "3".
 */
namespace GltccT
{
    using System;
    using Gltca99T;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Infragistics.Windows.Controls;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using Infragistics.Windows.Helpers;
    using Infragistics.Windows.Editors;
    using Sm;
    using JalroTra;
    using LorlaNor;
    using LorlaNor.SM.FormBrowse;

    public class StartUp : StartupBase
    {
        /// <summary>
        /// Converts a row's kind value into the flag that the read-only trigger in
        /// DataGrid_FieldLayoutInitialized tests. Any kind other than "3" (spaces trimmed) gives
        /// true, so those cells become read-only, while null or DBNull gives false and leaves the
        /// cell editable. ConvertBack returns the value's text, or "1" for null.
        /// </summary>
        [ValueConversion(typeof(string), typeof(bool))]
        private class KindConvrter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || value is System.DBNull)
                    return false;
                return (value.ToString().Trim() != "3");
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || value is System.DBNull)
                    return "1";
                return value.ToString();
            }
        }

        bool bLuy_ke = false;
        bool bIsShowAll = false;
        GltccTLoc loc = null;
        DataSet dsGltccT;
        public static DataRow drCommandInfo;

        /// <summary>
        /// Single-row filter table bound to the filter window. Show rebuilds it and GenSql reads
        /// kieu_bc, luy_ke and chon_mau from its first row. Show also adds it to the result
        /// dataset, and Ctrl+R moves it into each reloaded dataset.
        /// </summary>
        public static DataTable dtFilter = new DataTable("Filter");

        public static FormBrowse oBrowse;
        DataTable dtInfo, dtGltccT;
        private bool _luy_ke = false;
        /// <summary>
        /// Number of periods to report, read from the filter window in GenSql; together with
        /// Kieu_bc it fixes the report end date.
        /// </summary>
        private int Ky_bc = 3;
        /// <summary>
        /// Built by GenSql and run again unchanged by Ctrl+R, so a reload uses the parameters of
        /// the last GenSql call.
        /// </summary>
        SqlCommand cmdQuery;
        static string _ma_dvcs = "";
        /// <summary>
        /// Selects the browse strings (the ...browse1 ones when 0, the ...browse2 ones otherwise),
        /// and when 0 ConvertStringBrowse adds ":IV" to foreign-currency columns.
        /// </summary>
        private static int mau_bc_nt = 0;
        /// <summary>
        /// The command's browse string split on "|". Part 0 is the field list without cumulation,
        /// part 1 the list with cumulation, part 2 the F5 detail list, part 3 TemplateFields, and
        /// part 4 a tail appended after the period columns.
        /// </summary>
        private string[] sFieldArrays;
        public static string M_MAU_TT_QD = "";
        public static string M_ma_nt0 = "VND";
        public static string TemplateFields = "";
        private string sTong_ts = "270";
        private string sTong_nv = "440";

        /// <summary>
        /// _ngay_ct1 and _ngay_ct2 hold the report range computed by GenSql; the F5 detail query
        /// filters its lines by this range.
        /// </summary>
        private DateTime _ngay_ct1,_ngay_ct2,_ngay_ct3,_ngay_ct4;
        
	    /// <summary>
	    /// Period column names from the second result table, sorted by StringBrowseCompare and
	    /// refilled by each GetStringBrowse call.
	    /// </summary>
	    public static string[] pivotFields;
        private string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl;
        private string sNum_separator;
        public static DateTime M_ngay_ct0;
        public static DateTime Ngay_ct0;
        public static int Month;
        public static int Year;
        /// <summary>
        /// Period kind used by GenSql and GetDateStr: 1 days, 2 weeks, 3 months, 4 quarters of
        /// three months, 5 years of twelve months. Any other value keeps the end date equal to the
        /// start and gives empty column headers.
        /// </summary>
        public static int Kieu_bc;

        public override void Run()
        {
            Namespace = "GltccT";

            Show(Menu_Id);
        }

        /// <summary>
        /// Reads options, builds the info and filter tables, shows the filter dialog, runs the
        /// query and opens the grid. Each early return leaves the grid unshown.
        /// </summary>
        private void Show(string id)
        {
            M_MAU_TT_QD = SysObj.GetOption("M_MAU_TT_QD").ToString();
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            string sMyLName = SysObj.GetOption("M_TEN_GD").ToString();
            string sMyChiefAccName = SysObj.GetOption("M_TEN_KTT").ToString();
            
            // Without command info there is no procedure name or browse string, so nothing is
            // shown.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                return;
            }

            // A failure in any of these reads is ignored, the reads after it are skipped, and
            // those fields keep their previous values.
            try
            {
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");

                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");

                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            }
            catch
            {
            }

            // Header data for printing. One row is added after the query, and F7 copies the table
            // into the print dataset.
            dtInfo = new DataTable("tbInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof( DateTime )));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof( DateTime )));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add(new DataColumn("ngay_ct0", typeof( DateTime )));
            dtInfo.Columns.Add(new DataColumn("ma_nt0", typeof(string)));
            dtInfo.Columns.AddRange(new DataColumn[] { new DataColumn("kieu_bc", typeof(int)) });
            dtInfo.Columns.AddRange(new DataColumn[] { new DataColumn("ky_bc", typeof(int)) });
            dtInfo.Columns.Add("M_IP_TIEN");
            dtInfo.Columns.Add("M_IP_TIEN_NT");


            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1",typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct2",typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3",typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct4",typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("luy_ke",typeof(bool)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc",typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau",typeof(string)) });
            dtFilter.Columns.Add(new DataColumn("ngay_ct0", typeof( DateTime )));
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("kieu_bc", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ky_bc", typeof(int)) });
            
            // The default start date is 27 days before today; the filter window can change it
            // through txtNgay_ct0.
            Ngay_ct0 = DateTime.Today.AddDays(-27);
            // Values follow the column order above: no third or fourth date, no cumulation, mau_bc
            // 1, template "GltccT", kieu_bc 2 (weeks) and ky_bc 4.
            dtFilter.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, null, null, false, 1, "GltccT", Ngay_ct0, 2, 4 });


            if (M_LAN == "V")
                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            // The browse string needs at least five "|"-separated parts, because part 4 is read
            // later when the grid's field list is built.
            TemplateFields = sFieldArrays[3];

            loc = new GltccTLoc();
            loc.DisplayLanguage = M_LAN;

            // The dialog binds to the filter table, and Xuly gives it this instance.
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;

            loc.Xuly = this;

            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString());
            SysFunc.LoadIcon(loc);
            if (M_LAN != "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString());

            try
            {
                if (!(bool)loc.ShowDialog())
                {
                    // Outside the ZalnoVel host, cancelling the filter ends the application.
                    // Inside the host it only returns.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown(0);
                    return;
                }
            }
            catch (Exception ex)
            {
                // An exception while showing the filter dialog is only reported, and the flow goes
                // on to GenSql with the current filter values.
                MessageBox.Show(ex.Message);
            }

            // GenSql reads the dialog's controls, so it must run after the dialog closes.
            GenSql();

            dsGltccT = SysObj.ExcuteReader(cmdQuery);
            // An empty result ends the flow the same way as a cancelled filter.
            if (dsGltccT == null || dsGltccT.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }

            dtGltccT = dsGltccT.Tables[0];
            
            // Appending the filter table places it after the query's own tables; Ctrl+R relies on
            // this to carry it into a reloaded dataset.
            dsGltccT.Tables.Add(dtFilter);
            // Kieu_bc was set by GenSql, and the values follow dtInfo's column order.
            dtInfo.Rows.Add(new Object[] { _ngay_ct1, _ngay_ct2, sMyLName, sMyChiefAccName,Ngay_ct0, M_ma_nt0, Kieu_bc, dtFilter.Rows[0]["ky_bc"], sIp_tien, sIp_tien_nt });

            mau_bc_nt = 0;
            if (M_LAN == "V")
                if (mau_bc_nt == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else 
                if (mau_bc_nt == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string sDsBrw;
            // _luy_ke comes from the luy_ke filter column; cumulative reports start from part 1 of
            // the browse string, the others from part 0.
            if (_luy_ke)
                sDsBrw = sFieldArrays[1];
            else
                sDsBrw = sFieldArrays[0];

            // The grid's field list is the base list, then one ";name:H=header:format" entry per
            // period column from the second result table, then part 4. For example, with weekly
            // periods a column named B2 adds ";B2:H=<start+7 days> -> <start+13 days>:N0:120".
            sDsBrw = sDsBrw + GetStringBrowse(dsGltccT.Tables[1]) + ";" + sFieldArrays[4];
            Debug.WriteLine(sDsBrw);
            // Verify only writes unknown column names to the debug output; it does not stop the
            // grid.
            Verify(dtGltccT, sDsBrw);
            dtGltccT.TableName = "tbDetail";
            dtGltccT.DefaultView.Sort = "stt, ma_so";
            oBrowse = new FormBrowse(SysObj, dtGltccT.DefaultView, sDsBrw);
            // Handlers wired here cover bold rows on load, the F5 drill-down, F7 printing, Ctrl+R
            // reload, Ctrl+L reopening the filter, layout styling and per-record edit rights.
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
            
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
            
            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            // Only rows with in_ck equal to 1 are shown, which is the same subset that F7 prints.
            RecordFilter filter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            filter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

            oBrowse.frmBrw.LanguageID = "GltccTBrowse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Reopens the existing filter window instead of creating a new one, so its bound filter
        /// row keeps the last values. Focus is set at Background priority so it happens after the
        /// window is visible and laid out.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.cboKieu_bc.Focus();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Copies the dialog's start date, period kind and count into fields, derives the report
        /// end date and builds the stored-procedure command named in store_proc. For example, kind
        /// 4 with count 2 from the first day of month M adds six months and subtracts one day,
        /// ending on the last day of month M+5.
        /// </summary>
        public void GenSql()
        {
            Ngay_ct0 = loc.txtNgay_ct0.dValue;
            Kieu_bc = (int)dtFilter.Rows[0]["kieu_bc"];
            Ky_bc = (int)loc.txtKy_bc.nValue;

            // Both dates start at Ngay_ct0, so an unknown kind leaves a one-day range.
            _ngay_ct1 = _ngay_ct2 = Ngay_ct0;
            switch (Kieu_bc)
            {
                case 1:
                    // Kind 1 counts days, so a count of 1 gives a single day.
                    _ngay_ct2 = Ngay_ct0.AddDays(Ky_bc - 1);
                    break;
                case 2:
                    _ngay_ct2 = Ngay_ct0.AddDays(Ky_bc*7).AddDays(-1);
                    break;
                case 3:
                    _ngay_ct2 = Ngay_ct0.AddMonths(Ky_bc).AddDays(-1);
                    break;
                case 4:
                    _ngay_ct2 = Ngay_ct0.AddMonths(Ky_bc * 3).AddDays(-1);
                    break;
                case 5:
                    _ngay_ct2 = Ngay_ct0.AddMonths(Ky_bc * 12).AddDays(-1);
                    break;
            }

            _luy_ke = (bool)dtFilter.Rows[0]["luy_ke"];
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct0", SqlDbType.SmallDateTime).Value = Ngay_ct0;
            // Appending "%" makes the unit code a prefix match; an empty code matches every unit.
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            cmdQuery.Parameters.Add("@Luyke", SqlDbType.Bit).Value = _luy_ke;
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = dtFilter.Rows[0]["chon_mau"].ToString().Trim();
            // The kind is read again from the filter row and stored back into Kieu_bc in the same
            // statement, while the count comes from the control's value.
            cmdQuery.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = Kieu_bc = (int)dtFilter.Rows[0]["kieu_bc"];
            cmdQuery.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = loc.txtKy_bc.nValue;

            // Thêm options
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
        }

        /// <summary>
        /// Builds the period-column part of the field list from the first cell of the given table,
        /// which holds a ";"-separated list of column names. An empty table or empty cell adds no
        /// columns. Names are sorted with StringBrowseCompare and each is converted by
        /// ConvertStringBrowse, whose entries start with ";" so they append to the base list.
        /// </summary>
        string GetStringBrowse(DataTable dataTable)
        {
            if (dataTable.Rows.Count == 0)
                return "";

            string sValues = dataTable.Rows[0][0].ToString();
            if (sValues == "")
                return "";

            string sRet = "";
            pivotFields = sValues.Split(';');
            Array.Sort(pivotFields, new StringBrowseCompare());
            foreach (string item in pivotFields)
                sRet += ConvertStringBrowse(item.Trim());
            return sRet;
        }
        
	    /// <summary>
	    /// Turns one column name into a field-list entry ";name:H=header:format". Names starting
	    /// with A are foreign-currency period amounts (N1, plus ":IV" when mau_bc_nt is 0), names
	    /// starting with B are base-currency amounts (N0, width 120), and bracketed "[T_A]" or
	    /// "[T_B]" become total columns named T_A or T_B. Any other name gives an empty entry, so
	    /// it adds no column.
	    /// </summary>
	    private string ConvertStringBrowse(string item)
        {
            string sPre = item.Substring(0, 1);
            string sRet = ";" + item + ":H=";
            // For a bracketed name, the three characters after "[" become the field name.
            if (sPre == "[")
                sRet = ";" + item.Substring(1,3) + ":H=";
            switch (sPre)
            {
                case "A":
                    if (M_LAN == "V")
                         sRet = sRet + GetDateStr(Int32.Parse(item.Substring(1))) + " (n.tệ):N1";
                    else
                        sRet = sRet + "FC " + GetDateStr(Int32.Parse(item.Substring(1))) + ":N1";

                    if (mau_bc_nt == 0)
                        sRet += ":IV";
                    break;
                case "B":
                    sRet = sRet + GetDateStr(Int32.Parse(item.Substring(1))) + ":N0:120";
                    break;
                default:
                    // Names that start with neither A nor B are matched on their second to fourth
                    // characters, which is how "[T_A]" and "[T_B]" are recognised.
                    sPre = item.Substring(1, 3);
                    switch (sPre)
                    {
                        case "T_A":
                            if (M_LAN == "V")
                                sRet += "Tổng cộng n.tệ:N1";
                            else
                                sRet += "FC total:N1";

                            if (mau_bc_nt == 0)
                                sRet += ":IV";
                            break;
                        case "T_B":
                            if (M_LAN == "V")
                                sRet += "Tổng cộng:N0";
                            else
                                sRet += "Total:N0";
                            break;
                        default:
                            return "";
                    }
                    break;
            }
            return sRet;  
        }
        
        /// <summary>
        /// Gives the header text for period number period (1-based) from Ngay_ct0 and Kieu_bc: a
        /// single date for daily periods, otherwise "start -&gt; end". For example, with months
        /// starting on the 1st of month M, period 3 runs from the 1st of M+2 to the last day of
        /// M+2. Period 1 keeps the start at Ngay_ct0, and an unknown kind gives an empty string.
        /// </summary>
        private string GetDateStr(int period)
        {
            DateTime nDate1 = Ngay_ct0, nDate2 = Ngay_ct0;

            switch (Kieu_bc)
            {
                case 1:
                    if (period > 1)
                        nDate1 = nDate2 = Ngay_ct0.AddDays(period - 1);
                    break;
                case 2:
                    if (period > 1)
                         nDate1 = Ngay_ct0.AddDays((period - 1)*7);
                    nDate2 = Ngay_ct0.AddDays(period*7).AddDays(-1);
                    break;
                case 3:
                    if (period > 1)
                        nDate1 = Ngay_ct0.AddMonths(period - 1);
                    nDate2 = Ngay_ct0.AddMonths(period).AddDays(-1);
                    break;
                case 4:
                    if (period > 1)
                        nDate1 = Ngay_ct0.AddMonths(((period - 1) * 3));
                    nDate2 = Ngay_ct0.AddMonths(((period * 3))).AddDays(-1);
                    break;
                case 5:
                    if (period > 1)
                        nDate1 = Ngay_ct0.AddMonths(((period - 1) * 12));
                    nDate2 = Ngay_ct0.AddMonths(((period * 12))).AddDays(-1);
                    break;
                default:
                    return "";
            }
            if (Kieu_bc == 1)
                return nDate2.ToString("dd/MM/yyyy");
            else
                return nDate1.ToString("dd/MM/yyyy") + " -> " + nDate2.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// On first load, hooks RecordsInViewChanged so that each time the visible records change,
        /// every data record with a presenter gets bold text when its row's bold column is "1" and
        /// normal text otherwise. The handler then detaches itself from Loaded so the hook is added
        /// only once.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);
                        if (record.RecordType == RecordType.DataRecord)
                        {
                            if (recordPresenter != null)
                                if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                {
                                    recordPresenter.FontWeight = FontWeights.Bold;
                                }
                                else
                                {
                                    recordPresenter.FontWeight = FontWeights.Normal;
                                }
                        }
                    }
                }
            };
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        /// <summary>
        /// When a data record becomes active, sets AllowEdit on every field whose name starts with
        /// A, B, T_A or T_B to true only when the record's kind is "3". The setting belongs to the
        /// field, so it applies to the whole column until another record is activated.
        /// </summary>
        void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            XamDataGrid dataGrid = sender as XamDataGrid;
            if (dataGrid.ActiveRecord == null || dataGrid.ActiveRecord.RecordType != RecordType.DataRecord)
                return;

            DataRecord record = (dataGrid.ActiveRecord as DataRecord);
            object value = record.Cells["kind"].Value;

            foreach (Field field in record.FieldLayout.Fields)
            {
                if (field.Name.StartsWith("A") || field.Name.StartsWith("B") || field.Name.StartsWith("T_A") || field.Name.StartsWith("T_B"))
                {
                    record.Cells[field.Name].Field.Settings.AllowEdit = !((value is DBNull) || (string)value != "3");
                }
            }
        }

        /// <summary>
        /// Builds two numeric editor styles: one with the base-currency mask and format from
        /// M_IP_TIEN, one with the foreign-currency ones from M_IP_TIEN_NT. Each uses the current
        /// culture, a blank prompt character and a trigger that makes a cell read-only when
        /// KindConvrter maps its record's kind to true.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid dataGrid = sender as XamDataGrid;
            // The mask has the form "{double:-16.N}", where N is the decimal count that
            // SysFunc.GetFormatDecimal derives from the option.
            string mask_money = @"{" + string.Format(@"double:-16.{0}", SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN"))) + "}";
            string mask_money_nt = @"{"+ string.Format(@"double:-16.{0}",SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN_NT"))) +"}";
            string format_money = SysObj.GetOption("M_IP_TIEN") + ";#";
            string format_money_nt = SysObj.GetOption("M_IP_TIEN_NT") + ";#";

            Style numericEditorStyle = new Style(typeof(XamNumericEditor));
            Style numericEditorStyle2 = new Style(typeof(XamNumericEditor));
            Setter setter = new Setter(XamMaskedEditor.MaskProperty, mask_money);
            Setter setter2 = new Setter(XamMaskedEditor.MaskProperty, mask_money_nt);
            Setter setter4 = new Setter(ValueEditor.FormatProperty, format_money);
            Setter setter5 = new Setter(ValueEditor.FormatProperty, format_money_nt);
            Setter setter3 = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            Setter setter6 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');

            numericEditorStyle.Setters.Add(setter);
            numericEditorStyle.Setters.Add(setter4);
            numericEditorStyle.Setters.Add(setter3);
            numericEditorStyle.Setters.Add(setter6);

            numericEditorStyle2.Setters.Add(setter2);
            numericEditorStyle2.Setters.Add(setter5);
            numericEditorStyle2.Setters.Add(setter3);
            numericEditorStyle2.Setters.Add(setter6);

            DataTrigger trigger = new DataTrigger();
            Binding binding = new Binding();
            // The binding climbs to the cell's CellValuePresenter and reads that record's kind
            // cell, so the trigger is evaluated per cell rather than per column.
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            binding.Path = new PropertyPath("Record.Cells[kind].Value");
            binding.Converter = new KindConvrter();

            Setter setter13 = new Setter();
            setter13.Property = ValueEditor.IsReadOnlyProperty;
            setter13.Value = true;

            trigger.Binding = binding;
            trigger.Value = true;
            trigger.Setters.Add(setter13);

            numericEditorStyle.Triggers.Add(trigger);
            // The same trigger instance is added to both styles.
            numericEditorStyle2.Triggers.Add(trigger);

            // Skips the first three and the last five fields; with 12 fields only indexes 3 to 6
            // are styled. A and T_A fields get the foreign-currency style, B and T_B fields the
            // base-currency style.
            for (int iField = 3; iField < dataGrid.FieldLayouts[0].Fields.Count - 5; iField++)
            {
                Field field7 = dataGrid.FieldLayouts[0].Fields[iField];
                if (field7.Name.StartsWith("A") || field7.Name.StartsWith("T_A"))
                    field7.Settings.EditorStyle = numericEditorStyle2;
                else if (field7.Name.StartsWith("B") || field7.Name.StartsWith("T_B"))
                    field7.Settings.EditorStyle = numericEditorStyle;
            }
        }

        /// <summary>
        /// Checks a ";"-separated field list against a table. Each entry's name is the text before
        /// its first ":", and a name with no matching column is only written to the debug output.
        /// Null or empty input returns without checks.
        /// </summary>
        private void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return;
            if (fieldList == null || fieldList.Length == 0)
                return;

            DataColumnCollection columns = data.Columns;
            string[] fields = fieldList.Split(";".ToCharArray());
            string[] flds;
            foreach (string fld in fields)
            {
                flds = fld.Split(":".ToCharArray());
                if (!columns.Contains(flds[0]))
                    Debug.WriteLine(string.Format("Column {0} is invalid.", flds[0]));
            }
        }

        /// <summary>
        /// Reruns the last cmdQuery and swaps the new result into place, then rebuilds the grid's
        /// field layout and sums from the fresh period-column list.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet temp = SysObj.ExcuteReader(cmdQuery);
            if (dsGltccT == null || temp == null)
                return;

            DataTable table;

            // Giữ lại vị trí active
            DataRecord record = oBrowse.ActiveRecord;
            int record_position = 0;
            if (record != null)
                record_position = record.Index;
         
            // Tables after the query's own ones, such as the Filter table, move from the old
            // dataset to the new one. A DataTable can belong to only one DataSet, so each is
            // removed before it is added. The index stays fixed because each removal shifts the
            // next table into place: with 3 old tables and 2 new ones, i is 2 and one table moves.
            for (int i = temp.Tables.Count; i < dsGltccT.Tables.Count; )
            {
                table = dsGltccT.Tables[i];
                dsGltccT.Tables.Remove(table);

                temp.Tables.Add(table);
            }
            dsGltccT = temp;
            dtGltccT = dsGltccT.Tables[0];

            mau_bc_nt = 0;
            if (M_LAN == "V")
                if (mau_bc_nt == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else 
                if (mau_bc_nt == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string sDsBrw;
            if (_luy_ke)
                sDsBrw = sFieldArrays[1];
            else
                sDsBrw = sFieldArrays[0];
            sDsBrw = sDsBrw + GetStringBrowse(dsGltccT.Tables[1]) + ";" + sFieldArrays[4];

            // The layout is cleared and recreated because the period columns can differ after a
            // reload.
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout layout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, sDsBrw, dtGltccT);
            oBrowse.DataGrid.FieldLayouts.Add(layout);

            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, sDsBrw);

            oBrowse.DataGrid.DataSource = dtGltccT.DefaultView;
            // The in_ck filter belongs to the layout, so it is applied again to the new one.
            RecordFilter filter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            filter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

            // Old summaries are cleared before UpdateSumaryFields recalculates them.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }

        /// <summary>
        /// A plain F5 with no modifier keys runs the drill-down directly.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                _browser_F5(null, null);
            }
        }

        /// <summary>
        /// Doubles single quotes so account codes can be placed inside quoted SQL literals.
        /// </summary>
        private static string SqlText(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Opens a grid of ct00 ledger lines for the active row's accounts within the report range.
        /// Rows with a formula in cach_tinh and rows of kind "3" have no drill-down.
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null )
                return;
            
            CellCollection cells = oBrowse.ActiveRecord.Cells;
            DataRowView rc = oBrowse.ActiveRecord.DataItem as DataRowView;
            
            //Kiem tra co phai la hang tinh toan khong?
            if  (rc["cach_tinh"].ToString().Trim().Length > 0)
                return;

            // Kiem tra co phai ten nhom khong?
            if (cells["kind"].Value.ToString().Trim() == "3") 
                return;
               
            // tk_no and tk_co hold comma-separated account prefixes, with spaces removed.
            string sTk = rc["tk_no"].ToString().Trim().Replace(" ", "");
            string sTk2 = rc["tk_co"].ToString().Trim().Replace(" ", "");
            decimal iGiam = (decimal)rc["giam_tru"] ;
            String Tk_KQKD = SysObj.GetOption("M_TK_KQKD").ToString().Trim();

            string sFilter = "";
            // With debit accounts, lines with a nonzero debit amount on those accounts are taken.
            // tk_co narrows them by counter-account when given; otherwise giam_tru 1 widens them
            // to credit lines on the same accounts whose counter-account does not start with
            // M_TK_KQKD. For example, "111,112" becomes (ct00.tk LIKE '111%' OR ct00.tk LIKE
            // '112%').
            if (sTk.Length > 0)
            {
                sFilter = " (ABS(ct00.ps_no) + " + "ABS(ct00.ps_no_nt) != 0";
                sFilter = sFilter + " AND (ct00.tk LIKE '" + SqlText(sTk).Replace(",", "%' OR ct00.tk LIKE '") + "%'))";
                if (sTk2.Length > 0)
                {
                    sFilter = " AND " + sFilter + " AND (ct00.tk_du LIKE '" + SqlText(sTk2).Replace(",", "%' OR ct00.tk_du LIKE '") + "%')";
                }
                else if (iGiam == 1) //xem them Có
                {
                    sFilter = " AND (" + sFilter + " OR (ABS(ct00.ps_co) + " + "ABS(ct00.ps_co_nt) != 0";
                    sFilter = sFilter + " AND (ct00.tk LIKE '" + SqlText(sTk).Replace(",", "%' OR ct00.tk LIKE '") + "%')";
                    sFilter = sFilter + " AND (ct00.tk_du NOT LIKE '" + SqlText(Tk_KQKD) + "%')))";
                }
                else
                    sFilter = " AND " + sFilter;
            }
            else
            {
                // Without debit accounts, tk_co is used the same way on the credit side, and
                // giam_tru 1 also takes debit lines on those accounts.
                sFilter = "(ABS(ct00.ps_co) + " + "ABS(ct00.ps_co_nt) != 0";
                sFilter = sFilter + " AND (ct00.tk LIKE '" + SqlText(sTk2).Replace(",", "%' OR ct00.tk LIKE '") + "%'))";
                if (iGiam == 1) //xem them Nợ
                {
                    sFilter = " AND (" + sFilter + " OR (ABS(ct00.ps_no) + " + "ABS(ct00.ps_no_nt) != 0";
                    sFilter = sFilter + " AND (ct00.tk LIKE '" + SqlText(sTk2).Replace(",", "%' OR ct00.tk LIKE '") + "%')";
                    sFilter = sFilter + " AND (ct00.tk_du NOT LIKE '" + SqlText(Tk_KQKD) + "%')))";
                }
                else
                    sFilter = " AND " + sFilter;
            }

            //Tạo SqlCommand
            SqlCommand cmd = new SqlCommand();
            // One batch numbers the matched lines through identity(int,1,1) into #tmp, ordered by
            // date, voucher order and number, then returns them. Dates are written as yyyyMMdd
            // literals from _ngay_ct1 and _ngay_ct2, and the unit code uses the same prefix
            // parameter as GenSql.
            cmd.CommandText = "SELECT identity(int,1,1) as stt, ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp " +
                        " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh " +
                        " WHERE ngay_ct BETWEEN '" + _ngay_ct1.ToString("yyyyMMdd") + "' AND '" + _ngay_ct2.ToString("yyyyMMdd") + "'" + sFilter +
                        " AND ct00.ma_dvcs LIKE @Ma_dvcs ORDER BY ngay_ct, dmct.stt_ct_nkc, so_ct; SELECT * FROM #tmp";
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";

            Debug.WriteLine(cmd.CommandText);
            DataSet data = SysObj.ExcuteReader(cmd);
            // Part 2 of the browse string is the field list for this detail grid.
            string sDsBrw = sFieldArrays[2];
            Verify(data.Tables[0], sDsBrw);

            FormBrowse brw = new FormBrowse(SysObj, data.Tables[0].DefaultView, sDsBrw);

            SysFunc.LoadIcon(brw.frmBrw);
            brw.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết các tài khoản: " + sTk + ((sTk != "" && sTk2 != "") ? "," : "") + sTk2);
            if (M_LAN != "V")
                brw.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: " + sTk + ((sTk != "" && sTk2 != "") ? "," : "") + sTk2);

            DataTable logTable = dsGltccT.Tables[1];

            // This summary shows only a fixed label in the dien_giai column.
            brw.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
            {
                Calculator = new ValueSummaryCalculator()
                {
                    Value =  (M_LAN == "V" ? "Tổng phát sinh trong kỳ:":"Total:")
                },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });

            brw.frmBrw.LanguageID = "GltccTDetail";
            brw.ShowDialog();
        }

        /// <summary>
        /// Builds the print dataset: a copy of dtInfo as the first table, and the rows with in_ck =
        /// 1 copied as tbDetail. The local loc here is the print window, not the filter window
        /// field.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            GltccTIn loc = new GltccTIn();
            string filter = dtGltccT.DefaultView.RowFilter;

            DataSet dsPrint = new DataSet();
            dsPrint.Tables.Add(dtInfo.Copy());

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltccT, "tbDetail");

            dsPrint.Tables.Add((dtGltccT.Select("in_ck = 1")).CopyToDataTable());
            dsPrint.Tables[1].TableName = "tbDetail";

            loc.dsPrint = dsPrint;
            loc.ShowDialog();
        }

        /// <summary>
        /// Language-dependent captions: M_LAN "V" selects the Vietnamese text, and any other value
        /// selects the English text.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Ngoại tệ";
                return "Fc";

            }
        }

        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
                return "Report form " + M_ma_nt0 + "/Fc";
            }
        }

        public static string Bu_tru0
        {
            get
            {
                if (M_LAN == "V")
                    return "Không";
                return "No";

            }
        }

        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V")
                    return "Có";
                return "Yes";

            }
        }
        /// <summary>
        /// Walks up the visual tree and returns the first Window found, the object itself if it is
        /// one, or null when the top is reached without a Window.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject obj) 
        {
            if (obj == null) return null;
            if (obj is Window) return obj;
            return GetParent(VisualTreeHelper.GetParent(obj));
        }
        /// <summary>
        /// Searches the visual tree below parent depth first, in child order, and returns the first
        /// descendant of type T. A child of type T is returned before its own children are
        /// searched, and null comes back when parent is null or nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject 
        {
            if (parent == null) return null;
            
            T foundChild = null;
            
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                T childType = child as T;
                if (childType == null)
                {
                    foundChild = FindChild<T>(child);
                    if (foundChild != null) break;
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }
    }
}
