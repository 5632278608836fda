/*
 * Runs a period-by-period financial report. A filter dialog collects the period type, periods,
 * month, year, unit and template, and GenSql turns these into a stored-procedure command. The
 * result set feeds a grid whose period columns are built from a code list returned with the data:
 * the first table holds the report rows, the second the period codes, and the third the start and
 * end dates. After loading, the first row whose ma_so starts with the total-assets prefix is
 * compared with the first row starting with the total-capital prefix. Grid hotkeys reopen the
 * filter (Ctrl+L), rerun the query (Ctrl+R), drill into one account's ledger (F5) and print (F7).
 * State is shared through static fields, and GenSql must run before the query and before any
 * header is built, because it sets Kieu_bc, Month and Year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using Em = JalroTra.ExMessageBox;

using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using JalroTra;
using System.Windows.Resources;
using LorlaNor.SM.FormBrowse;
using System.Diagnostics;
using Britevex.Windows;
using LorlaNor;
using StringBrowseCompare = Gltca99T.StringBrowseCompare;
using Gltcb99TF10 = Gltcb.GltcbF10;

namespace Gltcb99T
{
    /// <summary>
    /// Report entry point built on StartupBase. Run starts it, and every grid handler below reads
    /// the static report state that Show and GenSql fill in.
    /// </summary>
    public class StartUp : JalroTra.StartupBase
    {

        /// <summary>
        /// True when ShowOption last switched the view to show every row. ShowOption compares it
        /// with the dialog's choice, so the row filter is only rewritten when the choice actually
        /// changes.
        /// </summary>
        private bool bIsShowAll = false;
        /// <summary>
        /// Filter dialog, created once in Show and kept so Ctrl+L can show it again with its
        /// previous values. GenSql reads its controls directly.
        /// </summary>
        private Gltcb99TLoc loc = null;
        /// <summary>
        /// Default ma_so prefix of the total-assets row used in the balance check after loading. It
        /// is replaced, together with sTong_nv, when loc.Tt_qd has the form 'name: a/b'.
        /// </summary>
        private string sTong_ts = "270";
        /// <summary>
        /// Default ma_so prefix of the total-capital row, compared against the row found with
        /// sTong_ts.
        /// </summary>
        private string sTong_nv = "440";

        #region .... Data ....

        // DataSet cua report
        private static System.Data.DataSet dsGltcb99T;
        // Thong tin user
        public static System.Data.DataTable dtFilter = new System.Data.DataTable("Filter");
        // Thong tin request
        public static System.Data.DataRow drCommandInfo;
        // FormBrowse 
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// dtGltcb99T is the first result table; it is renamed tbDetail and bound to the grid.
        /// dtInfo holds the single row of print parameters that F7 copies into the print DataSet.
        /// </summary>
        private static System.Data.DataTable dtInfo, dtGltcb99T;
        /// <summary>
        /// Built by GenSql and reused unchanged by Ctrl+R, so a refresh repeats the parameters of
        /// the last GenSql call.
        /// </summary>
        private static System.Data.SqlClient.SqlCommand cmdQuery;
        /// <summary>
        /// Base currency code, overwritten from the M_MA_NT0 option in Show and shown in
        /// ReportTypeCaption.
        /// </summary>
        public static string M_ma_nt0 = "VND";

        #endregion .... Data ....

        #region ..Thiet lap va viet SqlCommandQuery store

        // Tao mot table ao Table1 
        public static string[] sFieldArrays;
        /// <summary>
        /// Report date. It starts as today in Show, is replaced from the dialog in GenSql, and is
        /// copied into the print info.
        /// </summary>
        private DateTime _ngay_ct;
        /// <summary>
        /// Unit code prefix taken from the dialog. GenSql and the F5 query both append '%', so an
        /// empty value matches every unit.
        /// </summary>
        private static string _ma_dvcs = "";
        /// <summary>
        /// Numeric format strings for local and foreign-currency amounts. The drill-down totals use
        /// them unchanged, while the print info receives copies whose negative section may be
        /// rewritten in Show.
        /// </summary>
        private static string sIp_tien, sIp_tien_nt;
        /// <summary>
        /// Reset to 0 in Show. While it is 0, the first browse templates are chosen and
        /// foreign-currency period columns get the ':IV' flag.
        /// </summary>
        private static int mau_bc_nt = 0;

        /// <summary>
        /// Third '|'-separated part of the Vbrowse1 or Ebrowse1 template, kept from the first split
        /// in Show.
        /// </summary>
        public static string TemplateFields = "";
        // Cac cot dong trong pivot, cot chi tieu
        public static string FieldsFilter = string.Empty;
        /// <summary>
        /// Period column codes from the second result table, sorted. Codes starting with 'A' become
        /// local-currency columns and codes starting with 'B' foreign-currency ones; any other code
        /// is dropped.
        /// </summary>
        public static string[] pivotFields;
        public static int numOfPivotCol;
        /// <summary>
        /// Kieu_bc picks the period length in GetDateStr: 1 is one month, 2 is three months, 3 is
        /// twelve months. All three are set by GenSql from the filter row; Show also gives Month
        /// and Year their defaults.
        /// </summary>
        public static int Month, Year, Kieu_bc;
        /// <summary>
        /// Ngay_ct0 is the first cell of the third result table and anchors every period header.
        /// M_ngay_ct0 comes from the M_NGAY_KY1 system variable.
        /// </summary>
        public static DateTime M_ngay_ct0, Ngay_ct0;
        public static string M_MAU_TT_QD = "";
        #endregion ..Thiet lap va viet SqlCommandQuery store
        //Gọi form nhập điều kiện lọc
        public override void Run()
        {
            Namespace = "Gltcb99T";
            // Show blocks on its dialogs and ends the process itself with Environment.Exit, either
            // when the filter is cancelled or when the grid closes.
            Show(JalroTra.StartupBase.Menu_Id);
        }

        private void Show(string id)
        {
            // Command row for this menu id. It supplies the titles, the stored procedure name and
            // the '|'-separated browse templates used throughout.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);


            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            M_MAU_TT_QD = SysObj.GetOption("M_MAU_TT_QD").ToString();
            string M_TEN_GD = SysObj.GetOption("M_TEN_GD").ToString();
            string M_TEN_KTT = SysObj.GetOption("M_TEN_KTT").ToString();

            // Without a command row there is no procedure or template, so the method returns
            // before any dialog is shown.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                return;
            }
            //Lấy thông vào output
            try
            {
                // Any exception in these three reads is swallowed. A failed read leaves the field
                // unchanged, which is null for the format strings on a first run.
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            }
            catch (Exception)
            {
            }
            //Tạo 1 table ảo chuwas các thông số để in
            dtInfo = new DataTable("tbInfo");
            // The values added to dtInfo's single row later in Show are positional, so they must
            // keep this column order: ngay_ct, kieu_in, pagenum, ngay_ct0, kieu_bc, ky_bc, thang,
            // nam and the two formats.
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add("kieu_in");
            dtInfo.Columns.Add("pagenum");
            dtInfo.Columns.Add(new DataColumn("ngay_ct0", typeof(DateTime)));
            dtInfo.Columns.AddRange(new DataColumn[] { new DataColumn("kieu_bc", typeof(int)) });
            dtInfo.Columns.AddRange(new DataColumn[] { new DataColumn("ky_bc", typeof(int)) });
            dtInfo.Columns.AddRange(new DataColumn[] { new DataColumn("thang", typeof(int)) });
            dtInfo.Columns.AddRange(new DataColumn[] { new DataColumn("nam", typeof(int)) });
            dtInfo.Columns.Add("M_IP_TIEN");
            dtInfo.Columns.Add("M_IP_TIEN_NT");

            // Table chua cac loc ban dau
            _ngay_ct = DateTime.Now.Date;
            // The dialog binds to these columns through DataContext. The row added below provides
            // its initial choices.
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("bu_truct", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("bu_tru", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string)) });
          
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("kieu_bc", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ky_bc", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("thang", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("nam", typeof(int)) });
            // The default month is three months back, clamped to 1 instead of wrapping into the
            // previous year. In February, 2 - 3 = -1 becomes month 1 of the current year.
            Month = DateTime.Now.Month - 3;
            if (Month < 1) Month = 1;
            Year = DateTime.Now.Year;
            // Positional initial filter: today, bu_truct 1, bu_tru 1, mau_bc 1, template
            // 'Gltcb99T', kieu_bc 1 (monthly), ky_bc 3, then the month and year above.
            dtFilter.Rows.Add(_ngay_ct, 1, 1, 1, "Gltcb99T", 1, 3, Month, Year);

            // Khai bao mang cac truong
            // Dong tieu de tren luoi (browse)
            // Cac truong chi tieu
            if (M_LAN == "V")
                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            // After the '|' split, part 0 is the leading grid columns, part 1 the F5 drill-down
            // columns, part 2 this value, and part 3 the trailing columns.
            TemplateFields = sFieldArrays[2];

            // Form loc 
            loc = new Gltcb99TLoc();
            // The dialog edits dtFilter's single row directly and reaches this object through
            // Xuly.
            loc.DataContext = dtFilter;
            loc.Xuly = this;
            //set title bằng giá trị title lấy trong dm_commandquery
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            // Any language other than Vietnamese takes its title from Title2 instead of Title.
            if (M_LAN != "V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            // Cancelling the filter dialog ends the whole process rather than returning to a
            // caller.
            if (!(bool)loc.ShowDialog()) { Environment.Exit(0); return; }

            //Khi nhấn nút đồng ý, tạo SqlCommand thông qua hàm GenSql() 
            GenSql();

            // Excute Store Procedure
            dsGltcb99T = SysObj.ExcuteReader(cmdQuery);

            // Neu ko co so lieu thi return
            if (dsGltcb99T == null || dsGltcb99T.Tables.Count == 0)
            {
                // A null result or a result with no tables ends the process. The code after this
                // reads tables 0 to 2 and a table named table1 without further checks.
                Environment.Exit(0);
                return;
            }

            // Giu lai mang truong theo template ban dau
            FieldsFilter = dsGltcb99T.Tables["table1"].Rows[0][0].ToString().Replace("[", "").Replace("]", "");

            // Set info vao dtInfo
            dtGltcb99T = dsGltcb99T.Tables[0];
            // The filter table is appended after the result tables. Ctrl+R moves every table
            // beyond the new result's count into the new DataSet, so this table follows each
            // refresh.
            dsGltcb99T.Tables.Add(dtFilter);
            // Start of the report range. GetDateStr offsets every period header from this date.
            Ngay_ct0 = (DateTime)dsGltcb99T.Tables[2].Rows[0][0];

            // Local copies, so the stored format strings stay unchanged and only the print info
            // receives the parenthesised form.
            string t_ip_tien = sIp_tien;
            string t_ip_tien_nt = sIp_tien_nt;

            // Xử lý số tiền âm

            #region
            if (SysObj.GetOption("M_KIEU_SO_AM").ToString().Equals("2"))
            {
                String[] arr;
                // When option M_KIEU_SO_AM is '2', the negative section of a ';'-separated .NET
                // format is rewritten with parentheses, so '#,##0;-#,##0' becomes '#,##0;(#,##0)'.
                // A format without a second section, or whose second section does not start with
                // '-', is left as is.
                arr = t_ip_tien.Split(';');

                if (arr.Length > 1)
                {
                    if (arr[1].StartsWith("-"))
                    {
                        arr[1] = "(" + arr[1].Substring(1).Trim() + ")";
                    }
                }

                t_ip_tien = string.Join(";", arr);

                // Same rewrite for the foreign-currency format.
                arr = t_ip_tien_nt.Split(';');

                if (arr.Length > 1)
                {
                    if (arr[1].StartsWith("-"))
                    {
                        arr[1] = "(" + arr[1].Substring(1).Trim() + ")";
                    }
                }

                t_ip_tien_nt = string.Join(";", arr);
            }
            #endregion

            // Single print-info row. ky_bc comes from the filter row, while Kieu_bc, Month and
            // Year hold the values GenSql just set.
            dtInfo.Rows.Add(_ngay_ct, "1", "0", Ngay_ct0, Kieu_bc, dtFilter.Rows[0]["ky_bc"], Month, Year, t_ip_tien, t_ip_tien_nt);

            mau_bc_nt = 0;
            // A Tt_qd value such as 'x: 270/440' yields the two prefixes '270' and '440' after
            // trimming. Any other shape keeps the current prefixes.
            string[] s = loc.Tt_qd.Split(':');
            if (s.Length > 1) {
                string[] ss = s[1].Split('/');
                if (ss.Length > 1) {
                    sTong_ts = ss[0].Trim();
                    sTong_nv = ss[1].Trim();
                }
            }
            // LIKE with a trailing '%' is a prefix match on ma_so. Only the first matching row of
            // each list, in table order, is compared below.
            var listTs = dtGltcb99T.Select("ma_so LIKE '" + sTong_ts + "%'");
            var listNv = dtGltcb99T.Select("ma_so LIKE '" + sTong_nv + "%'");

            // A T_A mismatch shows message 2270, and a missing row on either side shows 2275 with
            // the same text. Both are informational and the report still opens. T_A must hold
            // decimals for these casts.
            if (listTs.Any() && listNv.Any()) 
            {
                decimal ts = (decimal)listTs[0]["T_A"];
                decimal nv = (decimal)listNv[0]["T_A"];
                if (ts != nv) ExMessageBox.Show(2270, SysObj, "Tổng tài sản không bằng tổng nguồn vốn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            } 
            else ExMessageBox.Show(2275, SysObj, "Tổng tài sản không bằng tổng nguồn vốn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // Xem
            if (M_LAN == "V")
                if (mau_bc_nt == 0) sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (mau_bc_nt == 0) sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            // Column spec: the template's leading part, one entry per period code from the second
            // result table, then ';' and the trailing part.
            string sBrowseItems = sFieldArrays[0] + GetStringBrowse(dsGltcb99T.Tables[1]) + ";" + sFieldArrays[3];
            // Tao browse cho report
            dtGltcb99T.TableName = "tbDetail";
            // The grid is bound to the DefaultView, so changes to RowFilter and Sort appear
            // immediately.
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtGltcb99T.DefaultView, sBrowseItems);

            // Add cac su kien
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);

            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

            // Typing a digit or letter in the grid starts cell editing, and F5 is also handled
            // here.
            oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
            // Loaded attaches the bold-row styling once the grid exists.
            oBrowse.DataGrid.Loaded += DataGrid_Loaded;

            //view report
            object tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tb != null)
            {
                ToolBar tool = tb as ToolBar;
            }

            // Set program name
            oBrowse.frmBrw.Title = (SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim()));
            if (M_LAN != "V") oBrowse.frmBrw.Title = (SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim()));

            //Khong hien dong ty le vao ban dau
            RecordFilter filter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            // Only in_ck = 1 rows are visible at first. This is a grid record filter, separate
            // from the view RowFilter that ShowOption changes.
            filter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

            oBrowse.frmBrw.LanguageID = "Gltcb99TBrowse";
            oBrowse.ShowDialog();
            // Closing the grid ends the process.
            Environment.Exit(0);
        }

        /// <summary>
        /// Shows the kept filter dialog again, marked as not a first load. Focus on the period-type
        /// combo is queued at Background priority so it runs after the dialog has been laid out.
        /// </summary>
        private void oBrowse_CTRL_L(object sender, EventArgs e) //HÓtkey nhận phím CTRL-L, this method is called from the oBrowse class 
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new System.Action(() => { loc.cboKieu_bc.Focus(); }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        #region .... Set Browse String ....
        // Lay ra browse
        private string GetStringBrowse(DataTable dataTable)
        {
            // Field ko toi da ky tu
            if (dataTable.Rows.Count == 0) return "";
            // The period codes are one ';'-separated string in the first cell. An empty table or
            // an empty cell adds no period columns.
            string sTempt = dataTable.Rows[0][0].ToString();
            if (sTempt == "") return "";
            string sBrowseString = "";
            pivotFields = sTempt.Split(new char[] { ';' });
            // Codes are kept in pivotFields and ordered with StringBrowseCompare before their
            // specs are concatenated.
            Array.Sort(pivotFields, new StringBrowseCompare());


            foreach (string item in pivotFields)
            {
                sBrowseString += ConvertStringBrowse(item.Trim());
            }
            return sBrowseString;
        }

        /// <summary>
        /// Turns one code into ';code:H=header...'. For 'A2' with Kieu_bc 1, the header is the
        /// second month's range and the spec ends ':N0:I0:170'. 'B' codes get a foreign-currency
        /// header with ':N1:I0', plus ':IV' when mau_bc_nt is 0. The characters after the letter
        /// must parse as an int.
        /// </summary>
        private string ConvertStringBrowse(string item)
        {
            string str = item.Substring(0, 1);
            string sString = ";" + item + ":H=";
            switch (str)
            {
                case "A":
                    sString = sString + GetDateStr(int.Parse(item.Substring(1))) + ":N0:I0:170";
                    break;
                case "B":
                    if (M_LAN == "V")
                        sString = sString + GetDateStr(int.Parse(item.Substring(1))) + " (n.tệ):N1:I0";
                    else
                        sString = sString + "FC " + GetDateStr(int.Parse(item.Substring(1))) + ":N1:I0";
                    if (mau_bc_nt == 0) sString += ":IV";
                    break;
                default:
                    return "";
            }
            return sString;
        }
        #endregion .... Set Browse String....


        #region .... GenSql ....
        /// <summary>
        /// Builds cmdQuery from the dialog and the filter row. As side effects it sets _ngay_ct,
        /// _ma_dvcs, Kieu_bc, Month and Year, which the headers, print info and drill-down read
        /// later.
        /// </summary>
        public void GenSql()
        {
            _ngay_ct = (DateTime)loc.M_NGAY_CT2;
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();

            int _ky_bc;
            // The procedure name comes from the command row. Every parameter is declared VarChar,
            // integers included.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = dtFilter.Rows[0]["chon_mau"].ToString().Trim();
            // The trailing '%' makes the unit a prefix match, and an empty code sends just '%'.
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";

            cmdQuery.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = Kieu_bc = (int)dtFilter.Rows[0]["kieu_bc"];
            // Ky_bc is read from the dialog's numeric box, not from the filter row.
            cmdQuery.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = _ky_bc = (int)loc.txtKy_bc.nValue;
            cmdQuery.Parameters.Add("@Thang", SqlDbType.VarChar).Value = Month = (int)dtFilter.Rows[0]["thang"];
            cmdQuery.Parameters.Add("@Nam", SqlDbType.VarChar).Value = Year = (int)dtFilter.Rows[0]["nam"];

            // @Advance is added only when the advanced filter is non-empty and does not contain
            // '1=1'; otherwise the parameter is not sent.
            if (loc.AdvanceFilter != null
                && loc.AdvanceFilter.Length > 0
                && loc.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
        }

        /// <summary>
        /// Builds a 'dd-MM-yyyy -&gt; dd-MM-yyyy' header for a 1-based period counted from
        /// Ngay_ct0. With Kieu_bc 2 and period 3, the start is Ngay_ct0 plus 6 months and the end
        /// is Ngay_ct0 plus 9 months minus one day. Period 1 starts at Ngay_ct0, and any other
        /// Kieu_bc gives an empty header.
        /// </summary>
        private string GetDateStr(int period)
        {
            DateTime date1 = Ngay_ct0;
            DateTime date2;
            switch (Kieu_bc)
            {
                case 1:
                    if (period > 1) date1 = Ngay_ct0.AddMonths(period - 1);
                    date2 = Ngay_ct0.AddMonths(period).AddDays(-1);
                    break;
                case 2:
                    if (period > 1) date1 = Ngay_ct0.AddMonths((period - 1) * 3);
                    date2 = Ngay_ct0.AddMonths(period * 3).AddDays(-1);
                    break;
                case 3:
                    if (period > 1) date1 = Ngay_ct0.AddMonths((period - 1) * 12);
                    date2 = Ngay_ct0.AddMonths(period * 12).AddDays(-1);
                    break;
                default:
                    return "";
            }
            return string.Format("{0:dd-MM-yyyy} -> {1:dd-MM-yyyy}", date1, date2);
        }

        private void StartUp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the view-options dialog that switches between all rows and in_ck = 1 rows.
            ShowOption();
        }

        private void oBrowse_F11(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Adds a RecordsInViewChanged handler that bolds rows whose bold column is '1' and sets
        /// every other visible data row to normal weight each time the visible records change.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as BasicGridView;
            grid.RecordsInViewChanged +=
                (s, args) =>
                {
                    for (int i = 0; i < grid.Records.Count; i++)
                    {
                        // Make sure this is a row record
                        DataRecord record = grid.Records[i] as DataRecord;
                        if (record != null)
                        {
                            RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);
                            // Records without a presenter are skipped, and so are non-data
                            // records. The row view must have a bold column.
                            if (recordPresenter != null && record.RecordType == RecordType.DataRecord)
                                if (((record.DataItem as DataRowView)["bold"]).ToString().Equals("1"))
                                    recordPresenter.FontWeight = FontWeights.Bold;
                                else
                                    recordPresenter.FontWeight = FontWeights.Normal;
                        }
                    }
                    // Language text is reapplied after each styling pass.
                    oBrowse.frmBrw.ChangeLanguage();
            };
            // Unhooked after the first Loaded, so later reloads do not stack more
            // RecordsInViewChanged handlers.
            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Reruns cmdQuery as last built and rebuilds the grid columns, summaries and print info
        /// from the new result. A null result, or no earlier result, leaves everything unchanged.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Set Sql command store proc
            var data = SysObj.ExcuteReader(cmdQuery);
            if (dsGltcb99T == null || data == null) return;

            DataTable dt;
            DataRecord activeRecord = oBrowse.ActiveRecord;
            int stt = 0;
            if (activeRecord != null)
                stt = activeRecord.Index;

            // Moves every old table beyond the new result's count, which includes the filter table
            // appended in Show, into the new DataSet. Each table is removed before it is added
            // because a DataTable can belong to only one DataSet, and i stays fixed while removals
            // shrink the old set. Example: with 3 new tables and 4 old ones, table 3 moves and the
            // loop ends.
            for (int i = data.Tables.Count; i < dsGltcb99T.Tables.Count; )
            {
                dt = dsGltcb99T.Tables[i];
                dsGltcb99T.Tables.RemoveAt(i);
                data.Tables.Add(dt);
            }

            dsGltcb99T = data;
            dtGltcb99T = dsGltcb99T.Tables[0];
            // Period headers use the new start date, so Ngay_ct0 must be updated before
            // GetStringBrowse runs below.
            Ngay_ct0 = (DateTime)dsGltcb99T.Tables[2].Rows[0][0];
            // Print info follows the latest run.
            DataRow drInfo = dtInfo.Rows[0];
            drInfo["ngay_ct"] = _ngay_ct;
            drInfo["ngay_ct0"] = Ngay_ct0;
            drInfo["kieu_bc"] = Kieu_bc;
            drInfo["ky_bc"] = dtFilter.Rows[0]["ky_bc"];
            drInfo["thang"] = Month;
            drInfo["nam"] = Year;
            // Set Template
            if (M_LAN == "V")
                if (mau_bc_nt == 0) sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (mau_bc_nt == 0) sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            // Dong tieu de tren luoi (browse)
            string sBrowseItems = sFieldArrays[0] + GetStringBrowse(dsGltcb99T.Tables[1]) + ";" + sFieldArrays[3];

            // browse
            dtGltcb99T.DefaultView.Sort = "stt, ma_so";
            // Old layouts are cleared so the new period columns replace them, and the sum field
            // list is rebuilt from the same spec.
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, sBrowseItems, dtGltcb99T);
            oBrowse.DataGrid.FieldLayouts.Add(fl);
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, sBrowseItems);
            // Tao browse cho report
            dtGltcb99T.TableName = "tbDetail";
            // Rebinds to the new view. The old summary definitions are then cleared and
            // recalculated.
            oBrowse.DataGrid.DataSource = dtGltcb99T.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            // Set Active record
            oBrowse.SetActiveRecord();
        }

        /// <summary>
        /// For an active data row, walks the fields from last to first and stops at ts_nv. Each
        /// field after ts_nv becomes editable when the row's ngoai_bang is 1, and read-only when it
        /// is DBNull or any other value. The setting belongs to the field, so it covers every row
        /// until another row is activated.
        /// </summary>
        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            XamDataGrid view = sender as XamDataGrid;

            if (view.ActiveRecord == null ||
                view.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

            DataRecord record = view.ActiveRecord as DataRecord;
            object value = record.Cells["ngoai_bang"].Value;
            for (int index = view.FieldLayouts[0].Fields.Count - 1; index >= 0; index--)
            {
                Field field = view.FieldLayouts[0].Fields[index];
                if (field.Name == "ts_nv") return;
                field.Settings.AllowEdit = value is DBNull ? false : (decimal)value == 1;
            }
        }

        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
        }

        /// <summary>
        /// With an active cell, a digit, keypad digit or letter key puts that cell into edit mode
        /// so the keystroke goes straight into it. F5 without modifiers opens the drill-down for
        /// the active row.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell == null) return;
            if (e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9
                || e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9
                || e.Key >= System.Windows.Input.Key.A && e.Key <= System.Windows.Input.Key.Z)
            {
                if (oBrowse.DataGrid.ActiveCell != null)
                    CellValuePresenter.FromCell(oBrowse.DataGrid.ActiveCell).StartEditMode();
            }
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                _browser_F5(null, null);
            }
        }
        #endregion .... GenSql ....
        /// <summary>
        /// Shows the view-options dialog. When its show-all choice differs from bIsShowAll, the
        /// view's RowFilter is cleared to show every row or set back to in_ck = 1.
        /// </summary>
        private void ShowOption()
        {
            Gltcb99TF10 oFSO = new Gltcb99TF10();
            oFSO.IsShowAll = bIsShowAll;
            oFSO.Title = SysFunc.Cat_Dau("Kiểu xem");

            if ((bool)oFSO.ShowDialog())
                if (oFSO.IsShowAll != bIsShowAll)
                {
                    bIsShowAll = oFSO.IsShowAll;
                    if (bIsShowAll) dtGltcb99T.DefaultView.RowFilter = "";
                    else dtGltcb99T.DefaultView.RowFilter = "in_ck = 1";
                }
        }
        /// <summary>
        /// Returns value1 minus value2, treating null or DBNull as 0; any other value must be a
        /// boxed decimal. Example: Cal(500m, DBNull.Value) is 500.
        /// </summary>
        public static decimal Cal(object value1, object value2)
        {
            decimal myDec1 = new decimal(0);
            decimal myDec2 = new decimal(0);
            if (!(value1 is System.DBNull) && value1 != null) myDec1 = (decimal)value1;
            if (!(value2 is System.DBNull) && value2 != null) myDec2 = (decimal)value2;
            return myDec1 - myDec2;
        }
        /// <summary>
        /// Drill-down for the active row's account tk. It lists ct00 lines between the report's
        /// start and end dates, then adds fixed bottom rows for the opening balance, period totals
        /// and closing balance. It returns if there is no active row or tk is blank.
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {
            var activeRecord = oBrowse.ActiveRecord;
            if (activeRecord == null) return;

            var cells = activeRecord.Cells;
            string tk = ((cells.Record.DataItem as System.Data.DataRowView)["tk"]).ToString().Trim();

            // The first two cells of the third result table are the report's start and end dates.
            DateTime? fDate = (DateTime?)dsGltcb99T.Tables[2].Rows[0][0];
            DateTime? tDate = (DateTime?)dsGltcb99T.Tables[2].Rows[0][1];
            if (tk.Length == 0) return;

            SqlCommand cmd = new SqlCommand();

            // Copies matching lines into #tmp with an IDENTITY stt and returns them. The voucher
            // table supplies ma_ct_in as ma_ct0, and the LEFT JOIN keeps lines that have no
            // matching customer. Both tk and ma_dvcs are prefix matches.
            cmd.CommandText = "SELECT IDENTITY(INT,1,1) as stt, ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp  FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh WHERE ngay_ct BETWEEN @Tu_ngay AND @Den_ngay AND ct00.tk LIKE @Tk + '%' AND ct00.ma_dvcs LIKE @Ma_dvcs + '%' ORDER BY ngay_ct, stt_ct_nkc, so_ct; SELECT * FROM #tmp";
            cmd.Parameters.Add("@Tu_ngay", System.Data.SqlDbType.DateTime).Value = fDate.Value.Date;
            cmd.Parameters.Add("@Den_ngay", System.Data.SqlDbType.DateTime).Value = tDate.Value.Date;
            cmd.Parameters.Add("@Tk", System.Data.SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = _ma_dvcs ?? "";
            Debug.WriteLine(cmd.CommandText);
            var data = SysObj.ExcuteReader(cmd);
            DataTable gl02202B = data.Tables[0];
            LorlaNor.SM.FormBrowse.FormBrowse oGLCD;
            // Drill-down columns come from the second '|' part of the current template.
            string sFields = sFieldArrays[1];

            oGLCD = new FormBrowse(SysObj, gl02202B.DefaultView, sFields);

            oGLCD.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết  " + tk);
            if (M_LAN != "V") oGLCD.frmBrw.Title = SysFunc.Cat_Dau("Detail  " + tk);

            string khong_am = ((cells["khong_am"].Value)).ToString().Trim();
            string ts_nv = ((cells["ts_nv"].Value)).ToString().Trim();

            string dorsarel_no = ((cells["dorsarel_no"].Value)).ToString().Trim();
            if (dorsarel_no != "1")
            {
                // When dorsarel_no is "1", balances are read per customer with Getsdkh; other rows are
                // read per account with Getsdtk. @Type 0 at the start date gives the opening
                // balance.
                cmd = new SqlCommand("dbo.Getsdtk");
            }
            else
            {
                cmd = new SqlCommand("dbo.Getsdkh");
                cmd.Parameters.Add("@istk_cn", System.Data.SqlDbType.Int).Value = 0;

            }
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            // @Type 0 is used with the start date. @Advance limits the read to accounts starting
            // with tk, with single quotes doubled inside the SQL text.
            cmd.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = 0;
            cmd.Parameters.Add("@Ngay_ct", System.Data.SqlDbType.DateTime).Value = fDate;
            cmd.Parameters.Add("@Advance", System.Data.SqlDbType.VarChar).Value = string.Format("tk LIKE '{0}%'", tk.Replace("'", "''"));

            var ds = SysObj.ExcuteReader(cmd);
            object du_no00 = (decimal)0;
            object du_co00 = (decimal)0;
            object du_no_nt00 = (decimal)0;
            object du_co_nt00 = (decimal)0;

            // No result table, or no rows, gives opening balances of zero.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                object myobject = new decimal(0);
                du_co_nt00 = myobject;
                du_no_nt00 = myobject;
                du_co00 = myobject;
                du_no00 = myobject;

            }
            else
            {
                // First pass nets each (customer, account) group as debit minus credit. When
                // dorsarel_no is not "1", each group is just an account. Both du_no00 and du_co00
                // start with that same net, and the loop below splits it by sign.
                var grp = ds.Tables[0].AsEnumerable()
                                       .GroupBy(ck => new
                                       {
                                           key1 = (dorsarel_no == "1") ? ck["ma_kh"] : "",
                                           key2 = ck["tk"]
                                       })
                                       .Select(g => new
                                       {
                                           key1 = g.Key.key1,
                                           key2 = g.Key.key2,
                                           du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                           du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                           du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                                           du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00")))
                                       });
                // The anonymous rows are turned into a DataTable so the sign split below can write
                // into them.
                DataTable dtSoDu = ToDataTable(grp.ToList());
                foreach (DataRow custRow in dtSoDu.Rows)
                {
                    // A negative local net moves to the credit column as a positive amount, so
                    // -300 becomes debit 0 and credit 300. A zero or positive net keeps its debit
                    // and sets credit to 0.
                    decimal du_no = System.Convert.ToDecimal(custRow["du_no00"]);
                    if (du_no < 0)
                    {
                        custRow["du_co00"] = -du_no;
                        custRow["du_no00"] = 0;
                    }
                    else
                        custRow["du_co00"] = 0;

                    decimal du_no_nt = System.Convert.ToDecimal(custRow["du_no_nt00"]);
                    if (du_no < 0)
                    {
                        custRow["du_co_nt00"] = -du_no_nt;
                        custRow["du_no_nt00"] = 0;
                    }
                    else
                        custRow["du_co_nt00"] = 0;
                }

                // Second pass groups by customer when dorsarel_no is "1", otherwise by account, and
                // nets each group again in both directions. Example: one customer on two
                // sub-accounts at +500 and -200 gives debit 300 and credit 0. Without dorsarel_no the
                // same two accounts stay in separate groups, giving debit 500 and credit 200.
                var gl02202E = dtSoDu.AsEnumerable()
                                       .GroupBy(ck => new
                                       {
                                           key1 = (dorsarel_no == "1") ? ck["key1"] : ck["key2"],
                                           key2 = (dorsarel_no == "1") ? "" : ck["key2"]
                                       })
                                       .Select(g => new
                                       {
                                           key1 = g.Key.key1,
                                           key2 = g.Key.key2,
                                           du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                           du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_co00"), x.Field<decimal>("du_no00"))),
                                           du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                                           du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_co_nt00"), x.Field<decimal>("du_no_nt00")))
                                       })
                            ;
                // Only positive group amounts are added up; a negative debit or credit from the
                // second pass counts as 0.
                du_no00 = gl02202E.Sum(x => x.du_no00 < 0 ? 0 : x.du_no00);
                du_co00 = gl02202E.Sum(x => x.du_co00 < 0 ? 0 : x.du_co00);
                du_no_nt00 = gl02202E.Sum(x => x.du_no_nt00 < 0 ? 0 : x.du_no_nt00);
                du_co_nt00 = gl02202E.Sum(x => x.du_co_nt00 < 0 ? 0 : x.du_co_nt00);

            }
            decimal du_no_dau = 0,
                           du_co_dau = 0,
                           du_no_dau_nt = 0,
                           du_co_dau_nt = 0,
                           du_no_cuoi = 0,
                         du_co_cuoi = 0,
                         du_no_cuoi_nt = 0,
                         du_co_cuoi_nt = 0;
            // The object results become decimals, and null or DBNull leaves 0.
            if (du_no00 != null && !(du_no00 is DBNull)) du_no_dau = (decimal)du_no00;
            if (du_co00 != null && !(du_co00 is DBNull)) du_co_dau = (decimal)du_co00;
            if (du_no_nt00 != null && !(du_no_nt00 is DBNull)) du_no_dau_nt = (decimal)du_no_nt00;
            if (du_co_nt00 != null && !(du_co_nt00 is DBNull)) du_co_dau_nt = (decimal)du_co_nt00;
            // Period totals are summed over the drill-down lines whose account starts with tk.
            // With no matching lines Compute returns DBNull, so the totals stay 0.
            object ps_no = gl02202B.Compute("Sum(ps_no)", "tk like '" + tk + "%'");
            object ps_co = gl02202B.Compute("Sum(ps_co)", "tk like '" + tk + "%'");
            object ps_no_nt = gl02202B.Compute("Sum(ps_no_nt)", "tk like '" + tk + "%'");
            object ps_co_nt = gl02202B.Compute("Sum(ps_co_nt)", "tk like '" + tk + "%'");
            decimal ps_no_dau = 0, ps_co_dau = 0, ps_no_dau_nt = 0, ps_co_dau_nt = 0;
            if (ps_no != null && !(ps_no is DBNull)) ps_no_dau = (decimal)ps_no;
            if (ps_co != null && !(ps_co is DBNull)) ps_co_dau = (decimal)ps_co;
            if (ps_no_nt != null && !(ps_no_nt is DBNull)) ps_no_dau_nt = (decimal)ps_no_nt;
            if (ps_co_nt != null && !(ps_co_nt is DBNull)) ps_co_dau_nt = (decimal)ps_co_nt;
            // The closing balance repeats the opening procedure choice, this time with @Type 1 at
            // the end date.
            if (dorsarel_no != "1")
            {
                cmd = new SqlCommand("dbo.Getsdtk");
            }
            else
            {
                cmd = new SqlCommand("dbo.Getsdkh");
                cmd.Parameters.Add("@istk_cn", System.Data.SqlDbType.Int).Value = 0;
            }
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = 1;
            cmd.Parameters.Add("@Ngay_ct", System.Data.SqlDbType.DateTime).Value = tDate;
            cmd.Parameters.Add("@Advance", System.Data.SqlDbType.VarChar).Value = string.Format("tk LIKE '{0}%'", tk.Replace("'", "''"));

            ds = SysObj.ExcuteReader(cmd);
            System.Diagnostics.Debug.WriteLine(cmd.CommandText);
            // No result table, or no rows, gives closing balances of zero.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                object myobject = new decimal(0);
                du_co_nt00 = myobject;
                du_no_nt00 = myobject;
                du_co00 = myobject;
                du_no00 = myobject;
            }
            else
            {
                var grp = ds.Tables[0].AsEnumerable()
                     .GroupBy(ck => new
                     {
                         key1 = (dorsarel_no == "1") ? ck["ma_kh"] : "",
                         key2 = ck["tk"]
                     })
                     .Select(g => new
                     {
                         key1 = g.Key.key1,
                         key2 = g.Key.key2,
                         du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                         du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                         du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                         du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00")))
                     })

            ;

                // Same per-group sign split and second netting pass as for the opening balance.
                DataTable dtSoDu = ToDataTable(grp.ToList());
                foreach (DataRow custRow in dtSoDu.Rows)
                {
                    decimal du_no = System.Convert.ToDecimal(custRow["du_no00"]);
                    if (du_no < 0)
                    {
                        custRow["du_co00"] = -du_no;
                        custRow["du_no00"] = 0;
                    }
                    else
                        custRow["du_co00"] = 0;

                    decimal du_no_nt = System.Convert.ToDecimal(custRow["du_no_nt00"]);
                    if (du_no < 0)
                    {
                        custRow["du_co_nt00"] = -du_no_nt;
                        custRow["du_no_nt00"] = 0;
                    }
                    else
                        custRow["du_co_nt00"] = 0;

                }
                var gl02202E = dtSoDu.AsEnumerable()
                      .GroupBy(ck => new
                      {
                          key1 = (dorsarel_no == "1") ? ck["key1"] : ck["key2"],
                          key2 = (dorsarel_no == "1") ? "" : ck["key2"]
                      })
                      .Select(g => new
                      {
                          key1 = g.Key.key1,
                          key2 = g.Key.key2,
                          du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                          du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_co00"), x.Field<decimal>("du_no00"))),
                          du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                          du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_co_nt00"), x.Field<decimal>("du_no_nt00")))
                      })
           ;
                du_no00 = gl02202E.Sum(x => x.du_no00 < 0 ? 0 : x.du_no00);
                du_co00 = gl02202E.Sum(x => x.du_co00 < 0 ? 0 : x.du_co00);
                du_no_nt00 = gl02202E.Sum(x => x.du_no_nt00 < 0 ? 0 : x.du_no_nt00);
                du_co_nt00 = gl02202E.Sum(x => x.du_co_nt00 < 0 ? 0 : x.du_co_nt00);


            }
            if (du_no00 != null && !(du_no00 is DBNull)) du_no_cuoi = (decimal)du_no00;
            if (du_co00 != null && !(du_co00 is DBNull)) du_co_cuoi = (decimal)du_co00;
            if (du_no_nt00 != null && !(du_no_nt00 is DBNull)) du_no_cuoi_nt = (decimal)du_no_nt00;
            if (du_co_nt00 != null && !(du_co_nt00 is DBNull)) du_co_cuoi_nt = (decimal)du_co_nt00;
            string ten_dong_dau;
            string ten_dong_cuoi;
            if (M_LAN == "V")
            {
                // The label names the positive side, with debit checked first. When neither side
                // is positive, a neutral label is used.
                ten_dong_dau = (du_no_dau > 0) ? "Số dư nợ đầu kỳ:" : (du_co_dau > 0) ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:";
                ten_dong_cuoi = (du_no_cuoi > 0) ? "Số dư nợ cuối kỳ:" : (du_co_cuoi > 0) ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:";
            }
            else
            {
                ten_dong_dau = (du_no_dau > 0) ? "Opening debit balance:" : (du_co_dau > 0) ? "Opening credit balance:" : "Opening balance:";
                ten_dong_cuoi = (du_no_cuoi > 0) ? "Closing debit balance:" : (du_co_cuoi > 0) ? "Closing credit balance:" : "Closing balance:";
            }
            //Add dữ liệu lên bảng thibrowse
            oGLCD.DataGrid.FieldSettings.SummaryDisplayArea = Infragistics.Windows.DataPresenter.SummaryDisplayAreas.BottomFixed;
            oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                {
                    Value = ten_dong_dau
                },
                Key = "tcSddk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });
            // Local amounts are formatted with sIp_tien as read from the options, without the
            // parenthesis rewrite made for printing.
            oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                {
                    Value = ((decimal)du_no_dau).ToString(sIp_tien)
                },
                Key = "tcNo_dk",
                StringFormat = "{0}",
                SourceFieldName = "ps_no"
            });
            oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                {
                    Value = ((decimal)du_co_dau).ToString(sIp_tien)
                },
                Key = "tcCo_dk",
                StringFormat = "{0}",
                SourceFieldName = "ps_co"
            });

            // The period label shares dien_giai with the opening and closing labels; its amounts
            // follow under ps_no and ps_co.
            oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                {
                    Value = (M_LAN == "V") ? "Tổng phát sinh trong kỳ:" : "Total in period"
                },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });
            oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                {
                    Value = ((decimal)ps_no_dau).ToString(sIp_tien)
                },
                Key = "tcPs_no",
                StringFormat = "{0}",
                SourceFieldName = "ps_no"
            });
            oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                {
                    Value = ((decimal)ps_co_dau).ToString(sIp_tien)
                },
                Key = "tcPs_co",
                StringFormat = "{0}",
                SourceFieldName = "ps_co"
            });

            // Closing rows follow the same label and amount layout as the opening rows.
            oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                {
                    Value = ten_dong_cuoi
                },
                Key = "tcSdck",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });
            oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                {
                    Value = ((decimal)du_no_cuoi).ToString(sIp_tien)
                },
                Key = "tcNo_ck",
                StringFormat = "{0}",
                SourceFieldName = "ps_no"
            });
            oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                {
                    Value = ((decimal)du_co_cuoi).ToString(sIp_tien)
                },
                Key = "tcCo_ck",
                StringFormat = "{0}",
                SourceFieldName = "ps_co"
            });

            // Foreign-currency rows are added only when the filter's mau_bc is not 1; mau_bc must
            // be an int in the filter row.
            if ((int)dtFilter.Rows[0]["mau_bc"] != 1)
            {
                oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator
                    {
                        Value = ((decimal)du_no_dau_nt).ToString(sIp_tien_nt)
                    },
                    Key = "tcNo_dk_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_no_nt"
                });
                oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator
                    {
                        Value = ((decimal)du_co_dau_nt).ToString(sIp_tien_nt)
                    },
                    Key = "tcCo_dk_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_co_nt"
                });

                oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator
                    {
                        Value = ((decimal)ps_no_dau_nt).ToString(sIp_tien_nt)
                    },
                    Key = "tcPs_no_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_no_nt"
                });
                oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator
                    {
                        Value = ((decimal)ps_co_dau_nt).ToString(sIp_tien_nt)
                    },
                    Key = "tcPs_co_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_co_nt"
                });
                oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator
                    {
                        Value = ((decimal)du_no_cuoi_nt).ToString(sIp_tien_nt)
                    },
                    Key = "tcNo_ck_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_no_nt"
                });
                oGLCD.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator
                    {
                        Value = ((decimal)du_co_cuoi_nt).ToString(sIp_tien_nt)
                    },
                    Key = "tcCo_ck_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_co_nt"
                });
            }

            // The language id is set before ShowDialog, which blocks until the drill-down is
            // closed.
            oGLCD.frmBrw.LanguageID = "Gltcb99TDetail";
            oGLCD.ShowDialog();
        }

        /// <summary>
        /// convert linq to data table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <returns></returns>
        private DataTable ToDataTable<T>(List<T> items)
        {
            // Creates a table named after T, with one column per public instance property and one
            // row per item. An empty list gives the columns and no rows.
            var tb = new DataTable(typeof(T).Name);

            // The same props array sets both the column order and the value order, so each value
            // always lands in its own column.
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in props)
            {
                var t = GetCoreType(prop.PropertyType);
                // Nullable<T> properties become columns of T, because DataColumn does not accept
                // Nullable types.
                tb.Columns.Add(prop.Name, t);
            }
            foreach (T item in items)
            {
                var values = new object[props.Length];
                for (var i = 0; i < props.Length; i++)
                {
                    values[i] = props[i].GetValue(item, null);
                }

                tb.Rows.Add(values);
            }

            return tb;
        }
        /// <summary>
        /// True for reference types and for Nullable&lt;T&gt;, and false for other value types such
        /// as decimal.
        /// </summary>
        public static bool IsNullable(Type t)
        {
            return !t.IsValueType || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        /// <summary>
        /// Unwraps Nullable&lt;T&gt; to T, so int? gives int. Reference types, plain value types
        /// and null come back unchanged.
        /// </summary>
        public static Type GetCoreType(Type t)
        {
            if (t != null && IsNullable(t))
            {
                if (!t.IsValueType)
                {
                    return t;
                }
                else
                {
                    return Nullable.GetUnderlyingType(t);
                }
            }
            else
            {
                return t;
            }
        }
        /// <summary>
        /// Builds the print DataSet with a copy of dtInfo as table 0 and the in_ck = 1 report rows
        /// as table 1, named tbDetail, then opens the print form with it.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            Gltcb99TIn loc1 = new Gltcb99TIn();

            string filter = dtGltcb99T.DefaultView.RowFilter;

            var dsTmp = new System.Data.DataSet();
            // The copy is needed because a DataTable can belong to only one DataSet, and dtInfo is
            // reused on every print.
            dsTmp.Tables.Add(dtInfo.Copy());
            // Khu DataSetOld trong oBrowse
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltcb99T, "Table");
            // Only in_ck = 1 rows are printed, whatever the view filter. With none, an empty
            // table of the same columns is printed.
            DataRow[] printRows = dtGltcb99T.Select("in_ck = 1");
            // CopyToDataTable throws on an empty array, so Clone supplies the empty table in that
            // case.
            dsTmp.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dtGltcb99T.Clone());
            dsTmp.Tables[1].TableName = "tbDetail";
            loc1.dsPrint = dsTmp;
            loc1.ShowDialog();
        }
        /// <summary>
        /// Captions below return Vietnamese text when M_LAN is 'V' and English text otherwise.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V") return "Ngoại tệ";
                else return "FC";
            }
        }
        public static string ReportTypeCaption
        {
            get
            {
                // Includes the base currency code, so with M_ma_nt0 'VND' the English text is
                // 'Report form VND/Fc'.
                if (M_LAN == "V") return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
                else return "Report form " + M_ma_nt0 + "/Fc";
            }
        }
        public static string Bu_truct0
        {
            get
            {
                // Caption for the per-customer balance choice; Bu_truct1 gives the per-account
                // choice.
                if (M_LAN == "V") return "Tính theo từng mã khách (có thể dư 2 vế)";
                else return "According to each customer code (can balance two sides)";
            }
        }
        public static string Bu_truct1
        {
            get
            {
                if (M_LAN == "V") return "Tính theo cả tài khoản (dư 1 vế)";
                else return "According to the account (balance 1 sides)";
            }
        }
        public static string Bu_tru0
        {
            get
            {
                // Bu_tru0 to Bu_tru2 give the captions for three choices of how lower-level
                // accounts are added up and offset.
                if (M_LAN == "V") return "Cộng và bù trừ theo mã khách của các tk cấp dưới";
                else return "Public and clearing customer account code of subordinates";
            }
        }
        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V") return "Cộng theo tk cấp dưới (không bù trừ theo mã khách)";
                else return "Account aggregation subodinates (not clearing upon client code)";
            }
        }
        public static string Bu_tru2
        {
            get
            {
                if (M_LAN == "V") return "Bù trừ theo tk cấp dưới (dư 1 vế)";
                else return "Offset by account lower level (balance 1 sides)";
            }
        }
    }
}
