/*
 * Shows a financial statement report. It reads system options and the command's settings, then
 * shows the GltccbpLoc filter dialog. GenSql turns the filter values into a stored-procedure
 * command, and that command's first result table is shown in a FormBrowse grid. The grid's columns
 * come from a '|'-separated browse definition whose {0} placeholder is filled with columns named
 * in the first cell of the second result table. Cell styles, bold rows and edit rights depend on
 * each row's kind and bold columns, and only rows with in_ck = 1 are shown. Keys on the grid
 * refresh the data (Ctrl+R), reopen the filter (Ctrl+L), open the ledger entries behind a row (F5)
 * and print (F7), all reusing the command and field lists kept in the class fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using SmDefine;
using LorlaNor;
using LorlaNor.SM;
using LorlaNor.SM.FormBrowse;
using SmReport;
using JalroTra;

namespace Gltccbp
{
    /// <summary>
    /// Entry class started through Run; it keeps the query, result tables and browse windows in
    /// fields so the key handlers can reuse them after the first display.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Result set of the stored procedure: table 0 is the detail (renamed tbDetail), table 1
        /// holds the pivot column list, and the Filter table is appended after them.
        /// </summary>
        DataSet dsGltccbp;
        /// <summary>
        /// One-row table bound to the filter dialog; GenSql reads and writes its columns, and it
        /// also travels inside dsGltccbp.
        /// </summary>
        DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// Settings row of the current menu command; its Vbrowse/Ebrowse, Title, Title2 and
        /// store_proc columns drive the browse layout, captions and query.
        /// </summary>
        public static DataRow drCommandInfo;
        private DataTable dtInfo, dtGltccbp;
        private SqlCommand cmdQuery;
        private static string _ma_bpht = "";
        /// <summary>
        /// Parts of the browse definition split on '|': [0] is used for the normal view, [1] when
        /// luy_ke is set, [2] for the F5 detail grid and [3] is exposed as TemplateFields.
        /// </summary>
        private string[] sFieldArrays;
        GltccbpLoc loc = null;
        bool _luy_ke = false;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// _ngay_ct1 and _ngay_ct2 are set by GenSql from the dialog and reused by the info table
        /// and the F5 detail date range.
        /// </summary>
        private DateTime _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4;
        /// <summary>
        /// Sorted pivot field names from the last GetStringBrowse call, kept public and static for
        /// other classes.
        /// </summary>
        public static string[] pivotFields;
        public static string M_MAU_TT_QD = "";
        private string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0 = "VND";
        /// <summary>
        /// Column-set selector used by ConvertStringBrowse to decide which amount columns get the
        /// :IV suffix; every path shown resets it to 0 before building a layout.
        /// </summary>
        private static int mau = 0;

        /// <summary>
        /// Part [3] of the browse definition, stored statically so other classes can read it after
        /// Show runs.
        /// </summary>
        public static string TemplateFields = "";
        
        public StartUp()
        {            
        }

        #region StartUp Members

        /// <summary>
        /// Sets the namespace used by the base class and starts the report for the menu id the host
        /// gave.
        /// </summary>
        public override void Run()
        {            
            Namespace = "Gltccbp";
            Show(Menu_Id);
        }
        #endregion

        /// <summary>
        /// Runs the whole report for one menu id. The order matters: options and command info
        /// first, then the dialog, then GenSql (which needs the dialog's values), then the query
        /// and the grid.
        /// </summary>
        private void Show(string id)
        {
            // Options are read before the command check; ten_gd and ten_ktt later fill the info
            // table used for printing.
            M_MAU_TT_QD = SysObj.GetOption("M_MAU_TT_QD").ToString();
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

            string ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();

            // Kiem tra command info
            if ((drCommandInfo == null) || drCommandInfo.ItemArray.Length == 0)
                return;
                
            // An exception from any read or cast in this block is swallowed, so the remaining
            // format strings and M_ngay_ct0 keep their earlier values.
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
            catch { }
            #region Table
            // INFO
            dtInfo = new DataTable("tbInfo");
            // Info table printed with the report: period dates and the two names read from
            // options; its row is added only after the query runs.
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");

            // FILTER
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
            // ngay_ct3 and ngay_ct4 start at today but GenSql overwrites them with the chosen
            // period before the query is sent.
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3", typeof(DateTime)), new DataColumn("ngay_ct4", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("luy_ke", typeof(bool)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string)) });
            // Seed row for the dialog: luy_ke false, mau_bc 1 and chon_mau "Gltccbp"; chon_mau is
            // later sent as @Mau.
            dtFilter.Rows.Add(_ngay_ct1,
                                _ngay_ct2,
                                DateTime.Now.Date,
                                DateTime.Now.Date, false, 1,"Gltccbp");

            #endregion

            // Language V uses the Vietnamese browse definition, every other value the English one;
            // here it is only needed for part [3].
            if (M_LAN == "V")
                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            // Throws if the definition has fewer than four '|' parts, before the dialog ever
            // opens.
            TemplateFields = sFieldArrays[3];


            // The dialog is bound to dtFilter and gets this object through Xuly, so it can reach
            // the report's public members while open.
            loc = new GltccbpLoc();
            loc.DisplayLanguage = M_LAN;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            loc.Xuly = this;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            
            // The title is set from Title first and replaced by Title2 for non-V languages after
            // the icon is loaded.
            SysFunc.LoadIcon(loc);
            if (M_LAN != "V")
                loc.Title =  SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
           
            try
            {
                // A cancelled filter ends the process when run on its own. Inside ZalnoVel it
                // only returns. If ShowDialog throws, the message is shown and the query still
                // runs.
                if (loc.ShowDialog() != true)
                {

                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown(0);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // GenSql must run after the dialog closes because it reads the dialog's date and text
            // controls.
            GenSql();
            dsGltccbp = SysObj.ExcuteReader(cmdQuery);



            // When no result is returned, nothing is shown. The application closes unless hosted
            // by ZalnoVel.
            if (dsGltccbp == null || dsGltccbp.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
            }
            else
            {
                // Kept as a separate reference because the table is renamed to tbDetail and used
                // by the grid, refresh and print paths.
                dtGltccbp = dsGltccbp.Tables[0];

                // The filter table joins the result set so print and refresh code find it next to
                // the detail data.
                dsGltccbp.Tables.Add(dtFilter);
                dsGltccbp.Tables[0].TableName = "tbDetail";

                // Uses the dates GenSql just stored, so this row has the chosen period and not the
                // values seeded into dtFilter.
                dtInfo.Rows.Add(_ngay_ct1,
                                _ngay_ct2,
                                ten_gd,
                                ten_ktt);

                // mau is set to 0 right before the test, so browse1 (Vbrowse1 or Ebrowse1) is
                // always picked here.
                mau = 0;
                if (M_LAN == "V")
                    if (mau == 0)
                        sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                    else
                        sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                else
                    if (mau == 0)
                        sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                    else
                        sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

                // The template has a {0} placeholder that is replaced by the pivot columns built
                // from the first cell of result table 1.
                string sFieldList;
                if (_luy_ke)
                {
                    // "{0}:0" is replaced before "{0}" so a placeholder written with the :0 suffix
                    // does not leave a stray ":0" behind the inserted list.
                    sFieldList = sFieldArrays[1].Replace("{0}:0", GetStringBrowse(dsGltccbp.Tables[1]));
                    sFieldList = sFieldList.Replace("{0}", GetStringBrowse(dsGltccbp.Tables[1]));
                }
                else
                {
                    sFieldList = sFieldArrays[0].Replace("{0}:0", GetStringBrowse(dsGltccbp.Tables[1]));
                    sFieldList = sFieldList.Replace("{0}", GetStringBrowse(dsGltccbp.Tables[1]));
                }
                // Only debug output: the final list is traced and Verify reports its unknown
                // column names; neither changes the grid.
                Debug.WriteLine(sFieldList);
                Verify(dtGltccbp, sFieldList);
                

                // Rows are shown in the order of the stt column, then ma_so.
                dtGltccbp.DefaultView.Sort = "stt, ma_so";
                oBrowse = new FormBrowse(SysObj, dtGltccbp.DefaultView, sFieldList);
                //doi mau 
                oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);

                // F5 opens the ledger entries of the current row, F7 prints, Ctrl+R reruns the
                // query and Ctrl+L reopens the filter dialog.
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);              

                // Field layout events set editor formats and read-only rules; record activation
                // switches editing of amount columns.
                oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
                oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;

                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = M_LAN;
                oBrowse.frmBrw.EscToClose = true;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau( drCommandInfo["Title"].ToString().Trim());
                if (M_LAN != "V")
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
                // Only rows whose in_ck column equals 1 are displayed; the F7 print path applies
                // the same rule.
                RecordFilter rf = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
                rf.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));
                oBrowse.frmBrw.LanguageID = "GltccbpBrowse";
                // Modal: Show returns only after the browse window closes.
                oBrowse.ShowDialog();
            }
             
        }

        /// <summary>
        /// Fills cmdQuery for the command's stored procedure from the dialog and dtFilter, and
        /// updates _ngay_ct1, _ngay_ct2, _luy_ke and _ma_bpht, which the info table, refresh and F5
        /// detail reuse.
        /// </summary>
        public void GenSql()
        {
            // The dialog's values are parsed through their string form, and the results go both to
            // the private fields and to ngay_ct3/ngay_ct4, so @Ngay_ct3 and @Ngay_ct4 carry the
            // same dates as @Ngay_ct1 and @Ngay_ct2.
            dtFilter.Rows[0]["ngay_ct3"] = _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            dtFilter.Rows[0]["ngay_ct4"] = _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());
            // Read from the bound filter row rather than from a control; a DBNull there makes the
            // cast throw.
            _luy_ke = (bool)dtFilter.Rows[0]["luy_ke"];
            
            _ma_bpht = loc.txtMabpht.Text.Trim();

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;

            // SmallDateTime parameters: the procedure gets the date values as they are, with no
            // conversion to text.
            cmdQuery.Parameters.Add(
                    new SqlParameter("@Ngay_ct1",
                    SqlDbType.SmallDateTime)).Value = _ngay_ct1;
            cmdQuery.Parameters.Add(
                    new SqlParameter("@Ngay_ct2",
                    SqlDbType.SmallDateTime)).Value = _ngay_ct2;
            cmdQuery.Parameters.Add(
                    new SqlParameter("@Ngay_ct3",
                    SqlDbType.SmallDateTime)).Value = dtFilter.Rows[0]["ngay_ct3"];
            cmdQuery.Parameters.Add(
                    new SqlParameter("@Ngay_ct4",
                    SqlDbType.SmallDateTime)).Value = dtFilter.Rows[0]["ngay_ct4"];
            cmdQuery.Parameters.Add(
                    new SqlParameter("@Ma_bpht",
                    SqlDbType.VarChar)).Value = _ma_bpht;
            cmdQuery.Parameters.Add(
                    new SqlParameter("@Luyke",
                    SqlDbType.Bit)).Value = _luy_ke;

            // Report form chosen in the dialog, trimmed; the seed value is "Gltccbp".
            cmdQuery.Parameters.Add(
                    new SqlParameter("@Mau",
                    SqlDbType.VarChar)).Value = dtFilter.Rows[0]["chon_mau"].ToString().Trim();

            // The @Advance parameter is added only when the advanced filter is non-empty and does
            // not contain "1=1", so a filter text that contains "1=1" is never sent.
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add(
                        new SqlParameter("@Advance",
                        SqlDbType.VarChar)).Value = loc.AdvanceFilter;
        }

        /// <summary>
        /// Shows the hidden filter dialog again without rerunning the query. Focus is set at
        /// Background priority so it happens after the dialog has been laid out and can take focus.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.txtNgay_ct1.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);

        }

        /// <summary>
        /// Builds the pivot column definitions from the first cell of a result table, a
        /// ';'-separated list of names. Returns "" when the table has no rows or the cell is empty;
        /// otherwise the items are sorted, each converted by ConvertStringBrowse, and the leading
        /// ';' is dropped.
        /// </summary>
        private string GetStringBrowse(DataTable dataTable)
        {
            if (dataTable.Rows.Count == 0) return "";
            string fieldList = dataTable.Rows[0][0].ToString();
            if (fieldList == "") return "";
            string s = "";
            // With mau 0, "A001;B001" becomes ";A001:S:H=001:N1:130:I0:IV" plus
            // ";B001:S:H=001:N0:130:I0", giving
            // "A001:S:H=001:N1:130:I0:IV;B001:S:H=001:N0:130:I0".
            pivotFields = fieldList.Split(';');
            Array.Sort(pivotFields, new StringBrowseCompare());
            foreach (string item in pivotFields)
            {
                s += ConvertStringBrowse(item.Trim());
            }
            return s.Substring(1);
        }

        /// <summary>
        /// Turns one pivot name into a column definition "name:S:H=caption:...". The first
        /// character picks the kind: A and B use the rest of the name as caption with N1 or N0, C
        /// and D return "", and other names are checked for a total code.
        /// </summary>
        private string ConvertStringBrowse(string item)
        {
            string fi = item.Substring(0, 1);
            // For names starting with '[' the column name is the three characters after the
            // bracket: "[T_A]" gives ";T_A:S:H=".
            string s1 = ";" + item + ":S:H=";
            if (fi == "[")
                s1 = ";" + item.Substring(1, 3) + ":S:H=";
            switch (fi)
            {
                case "A":
                    if (M_LAN == "V")
                    {
                        // Both language branches build the same text; ":IV" is added to A columns
                        // only when mau is 0.
                        s1 = s1 + item.Substring(1) + ":N1:130:I0";
                        if (mau == 0)
                            s1 += ":IV";
                    }
                    else
                    {
                        s1 = s1 + item.Substring(1) + ":N1:130:I0";
                        if (mau == 0)
                            s1 += ":IV";
                    }
                    return s1;
                case "B":
                    if (M_LAN == "V")
                    {
                        // B columns get ":IV" only when mau is 1, the opposite of A columns.
                        s1 = s1 + item.Substring(1) + ":N0:130:I0";
                        if (mau == 1)
                            s1 += ":IV";
                    }
                    else
                    {
                        s1 = s1 + item.Substring(1) + ":N0:130:I0";
                        if (mau == 1)
                            s1 += ":IV";
                    }
                    return s1;

                case "C":
                    if (M_LAN == "V")
                    {
                        s1 = s1 + "Kỳ trước n.tệ (" + item.Substring(1) + "):N1:130:I0";
                        if (mau == 0)
                            s1 += ":IV";
                    }
                    else
                    {
                        s1 = s1 + "FC Previous period amount (" + item.Substring(1) + "):N1:130:I0";
                        if (mau == 0)
                            s1 += ":IV";
                    }
                    // Previous-period items end by returning an empty string, so they add no
                    // column to the list.
                    s1 = "";
                    return s1;
                case "D":
                    if (M_LAN == "V")
                    {
                        s1 = s1 + "Kỳ trước (" + item.Substring(1) + "):N0:130:I0";
                        if (mau == 1)
                            s1 += ":IV";
                    }
                    else
                    {
                        s1 = s1 + "Previous period amount (" + item.Substring(1) + "):N0:130:I0";
                        if (mau == 1)
                            s1 += ":IV";
                    }
                    s1 = "";
                    return s1;
                default:
                    break;
            }
            // Characters 1 to 3 select a total column: "[T_A]" gives "T_A". A name of fewer than
            // four characters makes Substring throw.
            fi = item.Substring(1, 3);
            switch (fi)
            {
                // T_A and T_C follow the mau rule of A columns, T_B and T_D that of B columns; T_C
                // and T_D end with an empty string.
                case "T_A":
                    if (M_LAN == "V")
                    {
                        s1 = s1 + "Tổng cộng n.tệ:N1:130:I0";
                        if (mau == 0)
                            s1 += ":IV";
                    }
                    else
                    {
                        s1 = s1 + "FC amount:N1:130:I0";
                        if (mau == 0)
                            s1 += ":IV";
                    }
                    break;
                case "T_B":
                    if (M_LAN == "V")
                    {
                        s1 = s1 + "Tổng cộng:N0:130:I0";
                        if (mau == 1)
                            s1 += ":IV";
                    }
                    else
                    {
                        s1 = s1 + "Amount:N0:130:I0";
                        if (mau == 1)
                            s1 += ":IV";
                    }
                    break;

                case "T_C":
                    if (M_LAN == "V")
                    {
                        s1 = s1 + "Tổng cộng kỳ trước n.tệ:N1:130:I0";
                        if (mau == 0)
                            s1 += ":IV";
                    }
                    else
                    {
                        s1 = s1 + "FC Previous period amount:N1:130:I0";
                        if (mau == 0)
                            s1 += ":IV";
                    }
                    s1 = "";
                    break;
                case "T_D":
                    if (M_LAN == "V")
                    {
                        s1 = s1 + "Tổng cộng kỳ trước:N0:130:I0";
                        if (mau == 1)
                            s1 += ":IV";
                    }
                    else
                    {
                        s1 = s1 + "Previous period amount:N0:130:I0";
                        if (mau == 1)
                            s1 += ":IV";
                    }
                    s1 = "";
                    break;
                // Any other code, such as "X001" giving "001", yields no column at all.
                default:
                    return "";
            }
            return s1;
        }
        #region events

        /// <summary>
        /// Sets font weight per row: rows whose bold column is "1" are bold and all others normal.
        /// It runs on every RecordsInViewChanged, because presenters are created and reused as the
        /// user scrolls.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;

            grid.RecordsInViewChanged += (s, args) =>
            {
                // Every record is visited on each change; RecordPresenter.FromRecord returns null
                // for records not in view, and those are skipped.
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        var rp = RecordPresenter.FromRecord(record);
                        if (rp != null && record.RecordType == RecordType.DataRecord)
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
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
            // The Loaded handler removes itself so a later Loaded event does not attach a second
            // scroll handler.
            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Lets amount columns (A, B, T_A, T_B) be edited only when the activated row's kind is
        /// "3". Field settings belong to the whole column, so the rule of the most recently
        /// activated row applies to every row until another is activated.
        /// </summary>
        void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var dataGrid = sender as XamDataGrid;
            if (dataGrid.ActiveRecord == null || dataGrid.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            var record = dataGrid.ActiveRecord as DataRecord;
            object sKind = record.Cells["kind"].Value;

            foreach (Field f in record.FieldLayout.Fields)
            {
                if (f.Name.StartsWith("A") || f.Name.StartsWith("B") || f.Name.StartsWith("T_A") || f.Name.StartsWith("T_B"))
                {
                    record.Cells[f.Name].Field.Settings.AllowEdit = (!(sKind is System.DBNull) && (string)sKind == "3");
                }
            }

        }

        /// <summary>
        /// Converter for the read-only trigger: returns true (read-only) when kind is not "3" after
        /// trimming, false for null or DBNull.
        /// </summary>
        [ValueConversion(typeof(string), typeof(bool))]
        class KindConvrter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, 
                System.Globalization.CultureInfo culture)
            {
                if (value == null || value is System.DBNull)
                    return false;
                return value.ToString().Trim() != "3";
            }

            /// <summary>
            /// ConvertBack maps null or DBNull to "1" and otherwise returns the value's text.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                if (value == null || value is System.DBNull)
                    return "1";
                return value.ToString();
            }
        }

        
        /// <summary>
        /// Gives the amount columns numeric editors with masks and formats from the M_IP_TIEN and
        /// M_IP_TIEN_NT options, and makes them read-only for rows whose kind is not "3".
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            var grid = sender as XamDataGrid;
            // If GetFormatDecimal gives 2, the mask is "{double:-16.2}"; the "-" in the mask lets
            // negative amounts be entered.
            string formatNumber = "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN"))) + "}";
            string formatNumberNT = "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN_NT"))) + "}";

            // Display format is the option value plus ";#", used together with the current thread
            // culture.
            string format = ((string)SysObj.GetOption("M_IP_TIEN") + ";#");
            string formatnt = ((string)SysObj.GetOption("M_IP_TIEN_NT") + ";#");


            // Editor with mask to support negative signs          
            Style myEditorStyle = new Style(typeof(XamNumericEditor));
            Style myEditorStyleNT = new Style(typeof(XamNumericEditor));
            Setter maskSetter = new Setter(XamMaskedEditor.MaskProperty, formatNumber);
            Setter maskSetterNT = new Setter(XamMaskedEditor.MaskProperty, formatNumberNT);
            Setter formatSetter = new Setter(XamNumericEditor.FormatProperty, format);
            Setter formatSetterNT = new Setter(XamNumericEditor.FormatProperty, formatnt);
            Setter formatProviderSetter = new Setter(XamNumericEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            Setter promptSetter = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            myEditorStyle.Setters.Add(maskSetter);
            myEditorStyle.Setters.Add(formatSetter);
            myEditorStyle.Setters.Add(formatProviderSetter);
            myEditorStyle.Setters.Add(promptSetter);
            myEditorStyleNT.Setters.Add(maskSetterNT);
            myEditorStyleNT.Setters.Add(formatSetterNT);
            myEditorStyleNT.Setters.Add(formatProviderSetter);
            myEditorStyleNT.Setters.Add(promptSetter);

            //Read only setter
            DataTrigger readOnlyTrigger = new DataTrigger();
            // The binding climbs to the cell's CellValuePresenter and reads that record's kind
            // cell, so the trigger is evaluated per cell and not per column.
            Binding kindcol = new Binding();
            kindcol.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            kindcol.Path = new PropertyPath("Record.Cells[kind].Value");
            kindcol.Converter = new KindConvrter();
            Setter readOnlySetter = new Setter();
            readOnlySetter.Property = XamNumericEditor.IsReadOnlyProperty;
            readOnlySetter.Value = true;
            readOnlyTrigger.Binding = kindcol;
            readOnlyTrigger.Value = true;
            readOnlyTrigger.Setters.Add(readOnlySetter);
            // One trigger object is shared by both styles; it only sets IsReadOnly when the
            // converter returns true.
            myEditorStyle.Triggers.Add(readOnlyTrigger);
            myEditorStyleNT.Triggers.Add(readOnlyTrigger);

            // The first three and the last five fields are skipped; A/T_A fields get the NT style,
            // B/T_B fields the base currency style, and all others keep their editors.
            for (int i = 3; i < grid.FieldLayouts[0].Fields.Count - 5; i++)
            {
                Field f = grid.FieldLayouts[0].Fields[i];

                if (f.Name.StartsWith("A") || f.Name.StartsWith("T_A"))
                    f.Settings.EditorStyle = myEditorStyleNT;
                else if (f.Name.StartsWith("B") || f.Name.StartsWith("T_B"))
                    f.Settings.EditorStyle = myEditorStyle;
            }
        }

        /// <summary>
        /// Verify, kiem tra cac truong trong fieldlist co trong bang hay chua
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fieldList"></param>
        private void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return;
            if (fieldList == null || fieldList.Length == 0)
                return;

            DataColumnCollection cs = data.Columns;
            string[] fl = fieldList.Split(";".ToCharArray());
            string[] f;
            foreach (string s in fl)
            {
                f = s.Split(":".ToCharArray());
                if (!cs.Contains(f[0]))
                    Debug.WriteLine(String.Format("Column {0} is invalid.", f[0]));
            }

        }
        #endregion


        /// <summary>
        /// XU LE SU KIEN CTRL_R REFRESH
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {

            DataSet db = SysObj.ExcuteReader(cmdQuery);
            // If the new result or the old set is missing, the grid keeps its current data.
            if (dsGltccbp == null || db == null)
                return;

            DataTable tb;
            string rowfilter = dtGltccbp.DefaultView.RowFilter;
            DataRecord currentRecord = oBrowse.ActiveRecord;
            int currentRecord_Index = 0;
            if (currentRecord != null)
                currentRecord_Index = currentRecord.Index;
            
            // Tables from index db.Tables.Count onward (such as the Filter table) are moved from
            // the old set into the new one so they stay with the data.
            for (int j = db.Tables.Count; j < dsGltccbp.Tables.Count; j++)
            {
                tb = dsGltccbp.Tables[j];
                dsGltccbp.Tables.RemoveAt(j);
                db.Tables.Add(tb);
            }

            // The new set replaces the old, and table 0 becomes the grid's detail table; it is not
            // renamed to tbDetail here.
            dsGltccbp = db;
            dtGltccbp = dsGltccbp.Tables[0];

            mau = 0;
            if (M_LAN == "V")
                if (mau == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (mau == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

                // Same placeholder filling as in Show, using the new pivot list from table 1 of
                // the fresh result.
                string sFieldList;
                if (_luy_ke)
                {
                    sFieldList = sFieldArrays[1].Replace("{0}:0", GetStringBrowse(dsGltccbp.Tables[1]));
                    sFieldList = sFieldList.Replace("{0}", GetStringBrowse(dsGltccbp.Tables[1]));
                }
                else
                {
                    sFieldList = sFieldArrays[0].Replace("{0}:0", GetStringBrowse(dsGltccbp.Tables[1]));
                    sFieldList = sFieldList.Replace("{0}", GetStringBrowse(dsGltccbp.Tables[1]));
                }
            // The layout is rebuilt from scratch because the pivot columns can differ between
            // runs.
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout newFL = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView,
                                                            sFieldList,
                                                            dtGltccbp);
            oBrowse.DataGrid.FieldLayouts.Add(newFL);
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, sFieldList);

            oBrowse.DataGrid.DataSource = dtGltccbp.DefaultView;

            // Hien thi du lieu in_ck = 1
            RecordFilter rf = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            rf.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));
            
            // Xoa su kien SummaryDefinitions
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }

        /// <summary>
        /// Calls the F5 detail handler when F5 is down with no modifier keys, even before the grid
        /// sees the key.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                
                _browser_F5(null, null);
            }
        }

        /// <summary>
        /// XU LE SU KIEN F5 DETAILS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            CellCollection currentCell = oBrowse.ActiveRecord.Cells;
            DataRowView drv = oBrowse.ActiveRecord.DataItem as DataRowView;
            if (drv["kind"].ToString().Trim() != "1") return;
            string strPS = "";
            // Spaces are removed so "111, 112" becomes "111,112", which GetLikeCondition splits on
            // commas.
            string strTK_No = (currentCell["tk_no"].Value + "").ToString().Trim();
            strTK_No = strTK_No.Replace(" ", ""); //Xoa khoang trong giua cac TK
            string strTK_Co = (currentCell["tk_co"].Value + "").ToString().Trim();
            strTK_Co = strTK_Co.Replace(" ", "");
            // Unboxed directly to decimal, so this column must hold a decimal value for the detail
            // to open.
            decimal bu_tru = (decimal)currentCell["giam_tru"].Value;
            string TK_KQKD = SysObj.GetOption("M_TK_KQKD").ToString().Trim();

            SqlCommand cmdlct = new SqlCommand();
            // With a debit list: debit movements on those accounts. A credit list as well also
            // requires the contra account (tk_du) to match it.
            if (strTK_No.Length > 0)
            {
                strPS = " (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt) != 0";
                strPS = strPS + " AND (" + GetLikeCondition(cmdlct, "ct00.tk", strTK_No, "tk_no") + "))";
                if (strTK_Co.Length > 0)
                {
                    strPS = " AND " + strPS + " AND (" + GetLikeCondition(cmdlct, "ct00.tk_du", strTK_Co, "tk_co") + ")";
                }
                else if (bu_tru == 1)
                {
                    strPS = " AND (" + strPS + " OR (ABS(ct00.ps_co) + ABS(ct00.ps_co_nt) != 0";
                    strPS = strPS + " AND (" + GetLikeCondition(cmdlct, "ct00.tk", strTK_No, "tk_no_b") + ")";
                    strPS = strPS + " AND (ct00.tk_du NOT LIKE @tk_kqkd)))";
                    cmdlct.Parameters.Add("@tk_kqkd", SqlDbType.VarChar).Value = TK_KQKD + "%";
                }
                else
                    strPS = " AND " + strPS;
            }
            else
            {
                // With no debit list, credit movements on the tk_co accounts; if both lists are
                // empty the single LIKE pattern is "%", which matches every account.
                strPS = "(ABS(ct00.ps_co) + ABS(ct00.ps_co_nt) != 0";
                strPS = strPS + " AND (" + GetLikeCondition(cmdlct, "ct00.tk", strTK_Co, "tk_co") + "))";
                if (bu_tru == 1)
                {
                    strPS = " AND (" + strPS + " OR (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt) != 0";
                    strPS = strPS + " AND (" + GetLikeCondition(cmdlct, "ct00.tk", strTK_Co, "tk_co_b") + ")";
                    strPS = strPS + " AND (ct00.tk_du NOT LIKE @tk_kqkd)))";
                    cmdlct.Parameters.Add("@tk_kqkd", SqlDbType.VarChar).Value = TK_KQKD + "%";
                }
                else
                    strPS = " AND " + strPS;
            }
            // Rows are numbered with IDENTITY in the ORDER BY order through a temp table, then
            // selected back in one batch; dates are written as yyyyMMdd text.
            cmdlct.CommandText = "SELECT IDENTITY(int,1,1) as stt, ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp " +
                                    " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh WHERE ngay_ct BETWEEN '" + _ngay_ct1.ToString("yyyyMMdd") + "' AND '" + _ngay_ct2.ToString("yyyyMMdd") + "'" +
                                    strPS +
                                    " AND dbo.InList(ct00.ma_bpht, @ma_bpht, ',') = 1 ORDER BY ngay_ct, dmct.stt_ct_nkc, so_ct,stt_rec,nh_dk,abs(ps_co_nt),abs(ps_co),stt_rec0; SELECT * FROM #tmp";
            cmdlct.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = _ma_bpht;
            Debug.WriteLine(cmdlct.CommandText);
            DataSet dslct = SysObj.ExcuteReader(cmdlct);
            // Part [2] of the browse definition describes the detail columns; Verify only traces
            // unknown names.
            string sFieldList = sFieldArrays[2];
            Verify(dslct.Tables[0], sFieldList);
            LorlaNor.SM.FormBrowse.FormBrowse oBrowseCT = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dslct.Tables[0].DefaultView, sFieldList);
            SysFunc.LoadIcon(oBrowseCT.frmBrw);
            // Title lists the debit accounts, then the credit accounts after ", " when both are
            // present.
            oBrowseCT.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết các tài khoản: " + strTK_No +
                (strTK_No + strTK_No != "" && strTK_Co != "" ? ", " : "") + strTK_Co);
            if (M_LAN != "V")
                oBrowseCT.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: " + strTK_No +
                    (strTK_No + strTK_No != "" && strTK_Co != "" ? ", " : "") + strTK_Co);
            DataTable dtInfo = dsGltccbp.Tables[1];
            // Adds a fixed label in the dien_giai column of the summary row, next to the grid's
            // sums.
            oBrowseCT.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(
                                    new SummaryDefinition
                                    {
                                        Calculator = new ValueSummaryCalculator
                                        {
                                            Value = (M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total:")
                                        }, 
                                        Key = "tcPstk",
                                        StringFormat = "{0}",
                                        SourceFieldName = "dien_giai"
                                    });

            oBrowseCT.frmBrw.LanguageID = "GltccbpDetail";
            oBrowseCT.ShowDialog();
        }

        private static string GetLikeCondition(SqlCommand cmd, string column, string list, string prefix)
        {
            string[] parts = list.Split(',');
            string condition = "";
            for (int i = 0; i < parts.Length; i++)
            {
                string name = "@" + prefix + i;
                cmd.Parameters.Add(name, SqlDbType.VarChar).Value = parts[i] + "%";
                condition += (i > 0 ? " OR " : "") + column + " LIKE " + name;
            }
            return condition;
        }

        /// <summary>
        /// XU LE SU KIEN F7
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _browser_F7(object sender, EventArgs e)
        {
            GltccbpIn In = new GltccbpIn();
            string rowfilter = dtGltccbp.DefaultView.RowFilter;
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            // DSCopyWithFilter receives the grid and the result set by reference before the rows
            // to print are selected.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse,
                                ref dsGltccbp, "tbDetail");
            // With no row at in_ck = 1 an empty table of the same columns is printed.
            DataRow[] printRows = dtGltccbp.Select("in_ck = 1");
            // Only rows with in_ck = 1 are printed, matching the grid's record filter.
            ds.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable<DataRow>() : dtGltccbp.Clone());
            ds.Tables[1].TableName = "tbDetail";
            In.dsPrint = ds;
            In.ShowDialog();
        }
        #region charmanage

        /// <summary>
        /// Walks up the visual tree to the nearest Window, returning obj itself when it is a Window
        /// and null when no Window is found.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
                return null;
            if (obj is System.Windows.Window)
                return obj;
            return GetParent(VisualTreeHelper.GetParent(obj));
        }

        /// <summary>
        /// Depth-first search through the visual tree for the first descendant of type T, in child
        /// order; null when there is none or parent is null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            T foundChild = null;
            int children = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < children; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var castedChild = child as T;
                if (castedChild == null)
                {
                    foundChild = FindChild<T>(child);
                    if (foundChild != null)
                        break;
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
        #endregion

        /// <summary>
        /// Caption properties return Vietnamese text when M_LAN is "V" and English otherwise.
        /// </summary>
        public static string FcCaption
        {
            get { if (M_LAN == "V") return "Ngoại tệ"; else return  "Fc"; }
        }
        
        
        public static string ReportTypeCaption
        {
            // Includes the base currency code, e.g. "Report form VND/Fc" for M_ma_nt0 "VND".
            get { if (M_LAN == "V") return "Mẫu " + M_ma_nt0 + "/Ngoại tệ"; else return "Report form " + M_ma_nt0 + "/Fc"; }
        }
       
        public static string Bu_tru0
        {
            get { if (M_LAN == "V") return "Không"; else return "No"; }
        }
       
        public static string Bu_tru1
        {
            get { if (M_LAN == "V") return "Có"; else return "Yes"; }
        }
       
}
}
