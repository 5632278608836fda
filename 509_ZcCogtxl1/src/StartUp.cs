/*
 * Runs a filtered report: Run calls Show, which reads system options, builds a one-row filter
 * table and shows the filter window. After the dialog, GenSql turns the choices into a
 * stored-procedure command, and its result set is shown in a browse grid. Handlers on the grid add
 * further steps: F5 drills into the detail behind a row, F7 previews a printed report, Ctrl+R
 * re-runs the query and Ctrl+L reopens the filter window. All of them share static state that Show
 * and GenSql fill first: the command, the result DataSet, the filter row, the dates and the
 * procedure list.
 */
#pragma warning disable CS0114      // The member hides an inherited member; overriding was expected

#define DEBUG

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Markup;
using System.Windows.Baml2006;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events; // FieldLayoutInitializedEventArgs
using JalroTra;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;



using LorlaNor;
using LorlaNor.SM.FormBrowse;

using SmReport;

namespace ZcCogtxl1
{
    public class StartUp
        : StartupBase
    {

        /// <summary>
        /// Entry point called by the host. It sets the inherited Namespace property before Show
        /// runs the whole flow for the inherited menu id.
        /// </summary>
        public override void Run()
        {
            Namespace = "ZcCogtxl1";
            Show(Menu_Id);
        }

        // ************************************************************
        // Declaration Section !!!
        // ************************************************************
        static DataSet dsZcCogtxl1 = null;
        /// <summary>
        /// Command row for this menu. Its Vbrowse1/Ebrowse1, Title, Title2, store_proc and rep_file
        /// columns supply the grid layouts, titles, procedure names and report file.
        /// </summary>
        static DataRow drCommandInfo = null;
        /// <summary>
        /// One-row header table for the printed report. It holds the dates, the two names read from
        /// options, and ma_vv with its two looked-up names.
        /// </summary>
        static DataTable dtInfo = null;

        /// <summary>
        /// Single-row table bound as the filter window's DataContext. Row 0 feeds ma_vv and
        /// chon_mau to GenSql, and the table is appended to the result DataSet.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");
        public static DataTable ReportTable = null;

        /// <summary>
        /// Built by GenSql and re-executed unchanged by Ctrl+R, so a refresh uses the last filter
        /// values.
        /// </summary>
        static SqlCommand cmdQuery = null;
        /// <summary>
        /// Pipe-separated parts of Vbrowse1 or Ebrowse1. Part 0 is the main grid layout, part 1 the
        /// F5 detail layout and part 3 the TemplateFields, so at least four parts are required.
        /// </summary>
        static string[] sFieldArrays;

        /// <summary>
        /// _ngay_ct1 and _ngay_ct2 are set by GenSql. They are reused by the info table and by the
        /// F5 detail query.
        /// </summary>
        public static DateTime _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4;
        public static string CurrencyCodeBase = "VND", DecisionTemplateCode = string.Empty;

        static string sIp_gia;
        static string sIp_gia_nt;
        static string sIp_tien;
        static string sIp_tien_nt;
        static string sIp_sl;
        static string sNum_separator;
        static string sMau_report = "";

        static string _ma_dvcs = "";
        public static string TemplateFields = "", K_XML = "", DecisionStatus = "", BankReportName = "";
        public static DateTime M_ngay_ct0;
        public static string CaseCode = "";
        /// <summary>
        /// store_proc split on '|'. Element 0 is the main query run by GenSql and Ctrl+R, and
        /// element 1 is the detail procedure run by F5.
        /// </summary>
        public static string[] Procedures = null;

        FilterWindow loc = null;

        LorlaNor.SM.FormBrowse.FormBrowse oBrowse = null;

        /// <summary>
        /// Format string used by NumToString. It is filled by both the static constructor and Show.
        /// </summary>
        public static string M_Ip_Tien
        {
            get { return sIp_tien; }
        }

        public static string M_Ip_Tien_nt
        {
            get { return sIp_tien_nt; }
        }        

        // Initialize section;
        static StartUp()
        {
            
            try
            {
                // Fills the money formats before any instance runs. Any exception is swallowed, so
                // sIp_tien and sIp_tien_nt may stay null and DecisionTemplateCode empty.
                SysLib.RemotingClient.InitClientRemoteObject(ref SysObj);
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                DecisionTemplateCode = SysObj.GetOption("M_MAU_TT_QD").ToString();
            }
            catch (Exception)
            {
                
            }
        }
        private void Show(string id)
        {
            SysObj.SynchroFile(".", "Gltcd.exe");

            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            // Options are re-read on every Show, so later runs pick up changed settings.
            sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
            sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
            sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
            sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
            sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
            sIp_sl = (string)SysObj.GetOption("M_IP_SL");
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            K_XML = SysObj.GetOption("K_XML").ToString();

            CurrencyCodeBase = (string)SysObj.GetOption("M_MA_NT0");

            string s_ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string s_ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();

            // Without a command row, nothing is shown and no window opens. The options above are
            // still read first.
            if (drCommandInfo == null) return;
            if (drCommandInfo.ItemArray.Length == 0) return;

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("ma_vv");
            dtInfo.Columns.Add("ten_vv");
            dtInfo.Columns.Add("ten_vv2");


            // Rebuilt on every Show, replacing the table from the field initializer. Rows.Add
            // below is positional, so its values must follow this column order: ngay_ct1,
            // ngay_ct2, ngay_ct3, ngay_ct4, ma_vv, mau_bc, chon_mau.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), 
                                                         new DataColumn("ngay_ct2", typeof(DateTime))
                                                       });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3", typeof(DateTime)),
                                                         new DataColumn("ngay_ct4", typeof(DateTime))
                                                       });

            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_vv") });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc",typeof(int))});
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string)) });
            // On the first run both dates are DateTime.MinValue, because nothing has assigned them
            // yet. CaseCode carries the ma_vv chosen in the previous run.
            dtFilter.Rows.Add(_ngay_ct1,_ngay_ct2,null,null,CaseCode,1,"ZcCogtxl1");            
            if (M_LAN == "V")
                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            // Taken from the same pipe-split as the grid layouts. This requires a fourth part.
            TemplateFields = sFieldArrays[3];

            loc = new FilterWindow() { DataContext = dtFilter, XuLy = this, Title = (SysFunc.Cat_Dau(drCommandInfo["Title"].ToString()))};
            if (M_LAN != "V") loc.Title = (SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString()));
            // A cancelled filter ends the whole application unless it runs inside ZalnoVel.
            if (loc.ShowDialog() != true)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }

            // GenSql reads the values the dialog left in the filter window and dtFilter, so it
            // must run after ShowDialog returns true.
            GenSql();

            dsZcCogtxl1 = SysObj.ExcuteReader(cmdQuery); 
            // An empty result also ends the application outside ZalnoVel.
            if (dsZcCogtxl1 == null || dsZcCogtxl1.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }

            
            // dtFilter is added after the query's own tables. Ctrl+R relies on that order when it
            // carries the extra tables over to a fresh DataSet.
            ReportTable = dsZcCogtxl1.Tables[0] ;
            dsZcCogtxl1.Tables.Add(dtFilter);

            string ten_vv = "", ten_vv2 = "";
            // RowResult is null when no ma_vv was picked, so both names stay empty.
            if (loc.txtMa_vv.RowResult != null)
            {
                ten_vv = loc.txtMa_vv.RowResult["ten_vv"].ToString();
                ten_vv2 = loc.txtMa_vv.RowResult["ten_vv2"].ToString();
            }
            // Positional values must match the dtInfo column order set above.
            dtInfo.Rows.Add(_ngay_ct1, _ngay_ct2, s_ten_gd, s_ten_ktt, dtFilter.Rows[0]["ma_vv"], ten_vv, ten_vv2);
            if (M_LAN == "V")
                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            // Remembered for the next Show and passed as @ma_vv by F5.
            CaseCode = dtFilter.Rows[0]["ma_vv"].ToString();
            string sXml = sFieldArrays[0];

            // The query result must contain stt and ma_so, or setting Sort throws.
            ReportTable.DefaultView.Sort = "stt, ma_so";
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, ReportTable.DefaultView, sXml);
            // F5 drills down, F7 previews the report, Ctrl+R refreshes and Ctrl+L reopens the
            // filter.
            oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            // A plain F5 pressed anywhere in the form is also routed to the drill-down.
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            oBrowse.frmBrw.LanguageID = "ZcCogtxl1Browse";
            // Blocks until the browse form closes. Every later step runs from the handlers while
            // it is open.
            oBrowse.ShowDialog();
        }

        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            var grid = sender as XamDataGrid;
            // tk_no and tk_co are the cells F5 reads. They are styled as links and made read-only
            // in the first field layout, so both fields must exist there.
            grid.FieldLayouts[0].Fields["tk_no"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
            grid.FieldLayouts[0].Fields["tk_no"].Settings.AllowEdit = false;
            grid.FieldLayouts[0].Fields["tk_co"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
            grid.FieldLayouts[0].Fields["tk_co"].Settings.AllowEdit = false;
        }

        // Mở lại tiêu chí lọc
        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Reuses the same filter window instance. Its Closing handler cancels the close and
            // only hides the window, so it can be shown again with its values kept.
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            SysFunc.GetControl(loc);
            // The focus call is queued at Background priority, so it runs after the window has
            // become visible and laid out.
            loc.Dispatcher.BeginInvoke(
                new Action(() => { 
                    loc.txtNgay_ct1.Focus(); }),
                DispatcherPriority.Background);
            loc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                SysFunc.SetControl(loc);
                loc.Visibility = Visibility.Hidden;
            };
        }

        public void GenSql()
        {
            // Dates go through a ToString/Parse round trip and are kept for F5 and the info table.
            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());
            sMau_report = dtFilter.Rows[0]["chon_mau"].ToString().Trim();
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();
            Procedures = drCommandInfo["store_proc"].ToString().Split(new char[] { '|' });

            cmdQuery = new SqlCommand(Procedures[0]);
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
            // A trailing % is appended, so "CT" is passed as "CT%" and an empty code as "%".
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            cmdQuery.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = dtFilter.Rows[0]["ma_vv"];
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
            // Added only when the advanced filter is non-empty and does not contain "1=1".
            // Otherwise the parameter is left off the command.
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Each time the records in view change, every realized data row is made bold or normal
            // from its "bold" column.
            BasicGridView grid = sender as BasicGridView;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        // RecordPresenter.FromRecord gives null for rows not currently rendered,
                        // so those are skipped and styled once they scroll into view.
                        RecordPresenter rp = RecordPresenter.FromRecord(record);
                        if (rp != null && record.RecordType == RecordType.DataRecord)
                        {
                            // A DBNull value prints as "", so only the text "1" gives bold.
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
                }

            };
            // Loaded can fire again when the grid is reloaded. Removing the handler keeps the
            // RecordsInViewChanged handler from being attached more than once.
            grid.Loaded -= DataGrid_Loaded;
        }

        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Runs the same command again with the parameters of the last GenSql. If either
            // DataSet is null, the grid is left as it was.
            DataSet dsTemp = SysObj.ExcuteReader(cmdQuery); 
            if (dsZcCogtxl1 == null || dsTemp == null) return;

            DataTable dt;
            string sFilter = ReportTable.DefaultView.RowFilter;
            DataRecord activeRecord = oBrowse.ActiveRecord;
            int rowIndex = 0;
            // The active row's index is saved so the cursor can be put back after rebinding.
            if (activeRecord != null)
                rowIndex = activeRecord.Index;

            // i stays at the new result's table count, and each RemoveAt shifts the next extra
            // table down to that index. For example, 2 new tables and an old set of 2 results plus
            // Filter means only Filter moves. A table must leave its DataSet before Add, because a
            // table cannot belong to two DataSets.
            for (int i = dsTemp.Tables.Count; i < dsZcCogtxl1.Tables.Count; )
            {
                dt = dsZcCogtxl1.Tables[i];
                dsZcCogtxl1.Tables.RemoveAt(i);
                dsTemp.Tables.Add(dt);
            }
            dsZcCogtxl1 = dsTemp;

            ReportTable = dsZcCogtxl1.Tables[0];
            
            // Rebinding to the new view drops the old rows. Summaries are cleared before they are
            // rebuilt, so they are not added twice.
            oBrowse.DataGrid.DataSource =  ReportTable.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();

            // Restores the saved row only while it is still in range. With 10 rows and a saved
            // index of 12, the row chosen by SetActiveRecord stays active.
            if (rowIndex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[rowIndex];
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only F5 with no modifier triggers the drill-down, so Shift+F5 or Ctrl+F5 do nothing
            // here.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None) _browser_F5(null, null);
        }
        
        private void _browser_F5(object sender, EventArgs e)
        {
            // Drill-down needs an active row whose kind is "1" and at least one non-empty account.
            // Spaces inside the account lists are removed.
            if (oBrowse.ActiveRecord == null) return;
            CellCollection cells = oBrowse.ActiveRecord.Cells;
            DataRowView dr = cells.Record.DataItem as DataRowView;
            if (dr == null || dr["kind"].ToString().Trim() != "1") return;

            string sTk = cells["tk_no"].Value.ToString().Trim().Replace(" ", "");
            string sTk_du = cells["tk_co"].Value.ToString().Trim().Replace(" ", "");
            if (sTk_du == "" && sTk == "") return;

            string sAdvance = "";

            
            // A real tk_no gives a debit-side filter. Each comma becomes a new LIKE prefix, so
            // "111,112" yields "AND (tk LIKE '111%' OR tk LIKE '112%')".
            if (sTk.Length > 0 && sTk != "#")
            {
                sAdvance = " AND (ABS(ps_no) + ABS(ps_no_nt)) != 0";
                sAdvance += " AND (tk LIKE '" + SqlText(sTk).Replace(",", "%' OR tk LIKE '") + "%')";
                if (sTk_du.Length > 0 && sTk_du != "#")
                    sAdvance += " AND (tk_du LIKE '" + SqlText(sTk_du).Replace(",", "%' OR tk_du LIKE '") + "%')";
                else
                {
                    // Reaching here means tk_co is "#". The accounts that other rows pair with
                    // these tk_no prefixes are excluded from tk_du.
                    if (sTk_du.Length > 0)
                    {
                        string s = OtherAccounts(sTk, "CO");
                        if (s.Length > 0)
                            sAdvance += " AND NOT (tk_du LIKE '" + SqlText(s).Replace(",", "%' OR tk_du LIKE '") + "%')";
                    }
                }
            }
            else {
                // tk_no is empty or "#" here, so the credit side is used, with tk matched against
                // the tk_co prefixes.
                sAdvance = " AND (ABS(ps_co) + ABS(ps_co_nt)) != 0";
                sAdvance += " AND (tk LIKE '" + SqlText(sTk_du).Replace(",", "%' OR tk LIKE '") + "%')";
                if (sTk == "#") // Đầu kỳ
                {
                    string s = OtherAccounts(sTk_du, "NO");
                    if (s.Length > 0)
                        sAdvance += " AND NOT (tk_du LIKE '" + SqlText(s).Replace(",", "%' OR tk_du LIKE '") + "%')";
                }
            }            

            // In T-SQL, EXEC @store runs the procedure whose name is held in the variable. That is
            // how Procedures[1] is called with the five arguments that follow.
            string sql = "EXEC @store @ngay_ct1, @ngay_ct2, @ma_vv, @ma_dvcs, @advance";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = Procedures[1];
            // Dates are sent as yyyyMMdd text rather than as date values.
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = _ngay_ct1.ToString("yyyyMMdd");
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = _ngay_ct2.ToString("yyyyMMdd");
            cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = CaseCode;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = _ma_dvcs;
            cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = sAdvance;


            // Compiled in because DEBUG is defined at the top of the file.
            Debug.WriteLine(cmd.CommandText);
            DataSet ds = SysObj.ExcuteReader(cmd);
            // The detail grid uses part 1 of the layout string.
            string sXml = sFieldArrays[1];
            LorlaNor.SM.FormBrowse.FormBrowse browser = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, ds.Tables[0].DefaultView, sXml);

            if (M_LAN == "V")
                browser.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết các Tk: " + sTk + (sTk_du.Trim() == "" ? "" : ",") + sTk_du);
            else
                browser.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: " + sTk + (sTk_du.Trim() == "" ? "" : ",") + sTk_du); 

            DataTable dtSum = dsZcCogtxl1.Tables[1];

            // Adds a summary keyed tcPstk that shows a fixed caption in the dien_giai column.
            browser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(
                            new SummaryDefinition()
                            {
                                Calculator = new ValueSummaryCalculator { Value = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" },
                                Key = "tcPstk",
                                StringFormat = "{0}",
                                SourceFieldName = "dien_giai"
                            });
           
            browser.frmBrw.LanguageID = "ZcCogtxl1Detail";

            browser.ShowDialog();
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside the quoted LIKE literals: "O'K" becomes
        /// "O''K", and null becomes "".
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// For "CO", it looks at rows with a real tk_co and matches their tk_no against tk,
        /// collecting their tk_co; "NO" swaps the roles. A row counts when its number of prefix
        /// matches equals the number of prefixes in tk. For example, tk "111,112" against a row
        /// with tk_no "1111,1121" and tk_co "331" gives 2 = 2, so "331" is collected.
        /// </summary>
        private string OtherAccounts(string tk, string type)
        {
            DataRow[] allRows;
            if (type == "CO")
                allRows = ReportTable.Select("tk_co <> '#' AND TRIM(tk_co) <> ''");
            else
                allRows = ReportTable.Select("tk_no <> '#' AND TRIM(tk_no) <> ''");

            object tk_no, tk_co;
            string tk_du, tk_doi_ung;
            string[] arr, arrX;
            int count = 0;
            string result = "";

            foreach (DataRow row in allRows)
            {
                tk_no = row["tk_no"];
                tk_co = row["tk_co"];
                if (tk_no == null || tk_no is DBNull) tk_no = "";
                if (tk_co == null || tk_co is DBNull) tk_co = "";
                count = 0;
                if (type == "CO")
                {
                    tk_du = tk_no.ToString();
                    tk_doi_ung = tk_co.ToString();
                }
                else
                {
                    tk_du = tk_co.ToString();
                    tk_doi_ung = tk_no.ToString();
                }
                arr = tk.Split(",".ToCharArray());

                foreach (string s in arr)
                {
                    arrX = tk_du.Split(",".ToCharArray());
                    foreach (string x in arrX)
                    {
                        if (x.StartsWith(s)) count++;
                    }
                }
                if (count == arr.Length)
                {
                    result += "," +  tk_doi_ung.Trim();
                }
            }
            // Returns "" when nothing matched, so callers skip the NOT clause. Otherwise the
            // leading comma is dropped.
            if (result.Length == 0) return "";
            else return result.Substring(1);
        }

        private void _browser_F7(object sender, EventArgs e)
        {
            // Builds a two-table DataSet for the report: a copy of dtInfo and the rows flagged
            // in_ck = 1.
            ReportManager reportManager = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), 0, BankReportName);
            DataSet ds = new DataSet();
            // A copy is added so dtInfo itself never joins this DataSet and can be added again on
            // the next F7.
            ds.Tables.Add(dtInfo.Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsZcCogtxl1, "Table");
            var rows = dsZcCogtxl1.Tables[0].Select("in_ck = 1");
            // CopyToDataTable throws on an empty sequence, so an empty selection is replaced by an
            // empty copy of the table's schema.
            ds.Tables.Add(rows.Length > 0 ? rows.CopyToDataTable() : dsZcCogtxl1.Tables[0].Clone()); 
            // The second table is named Table in both branches above.
            ds.Tables[1].TableName = "Table";
            reportManager.Preview(ds);
        }

        /// <summary>
        /// This caption and the three after it return Vietnamese text when M_LAN is "V" and English
        /// otherwise.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V") return "Ngoại tệ"; else return "FC";
            }
        }

        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN == "V") return "Mẫu " +  CurrencyCodeBase + "/Ngoại tệ"; else return "Report form " + CurrencyCodeBase +"/Fc";
            }
        }

        public static string OffsetNoCaption
        {
            get
            {
                if (M_LAN == "V") return "Không"; else return "No";
            }    
        }

        public static string OffsetYesCaption
        {
            get
            {
                if (M_LAN == "V") return "Có"; else return "Yes";
            }
        }

        /// <summary>
        /// Null, DBNull and non-numeric values become 0. Negatives are shown in parentheses without
        /// a sign, using the M_Ip_Tien format, so -1500 with "#,##0" gives "(1,500)" under an
        /// invariant-style culture.
        /// </summary>
        public static string NumToString(object value)
        {
            if (value is DBNull || value == null) value = 0;
            decimal convert_decimal = Convert.ToDecimal(0);
            if (!Decimal.TryParse(value.ToString(), out convert_decimal))
                convert_decimal = Convert.ToDecimal(0);

            if (convert_decimal < 0)
                return String.Format("({0})", ((-convert_decimal).ToString(M_Ip_Tien)));
            else
                return String.Format("{0}", convert_decimal.ToString(M_Ip_Tien));
        }

        /// <summary>
        /// Same as NumToString, but formatted with the M_Ip_Tien_nt format.
        /// </summary>
        public static string NumToStringFC(object value)
        {
            if (value is DBNull || value == null) value = 0;
            decimal convert_decimal = Convert.ToDecimal(0);
            if (!Decimal.TryParse(value.ToString(), out convert_decimal))
                convert_decimal = Convert.ToDecimal(0);

            if (convert_decimal < 0)
                return String.Format("({0})", ((-convert_decimal).ToString(M_Ip_Tien_nt)));
            else
                return String.Format("{0}", convert_decimal.ToString(M_Ip_Tien_nt));
        }

    }
}
