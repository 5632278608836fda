/*
 * Runs a report over a date range. Show reads the command's configuration row and number-format
 * options, shows the Gltchd44Loc filter dialog, builds a stored-procedure command in GenSql and
 * displays the last result table in a FormBrowse grid. The grid's key handlers share that command
 * and the dataset: CTRL_R re-executes it and rebuilds the layout, CTRL_L reopens the filter
 * dialog, F5 reruns the procedure for one ma_hd and shows its lines with opening, arising and
 * closing rows computed by SoDu, and F7 sends rows to ReportManager for preview. GenSql must run
 * before any of these handlers, since they read cmdQuery and KindStyleReport.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Data.SqlClient;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.Linq;
using SmReport4;
using System.Windows.Threading;

namespace Gltchd44
{
    public class StartUp : StartupBase
    {
        public StartUp()
        {
        }

        /// <summary>
        /// Result of the stored procedure. The code uses its last table as the grid rows and the
        /// table before it as placeholder text rows, so the procedure must return at least two
        /// tables.
        /// </summary>
        private DataSet dsGltchd44;
        /// <summary>
        /// Configuration row for the menu id. Its columns bar/bar2, rep_file, store_proc and
        /// Vbrowse1/2 or Ebrowse1/2 drive the titles, report file, procedure name and grid layouts.
        /// </summary>
        private DataRow drCommandInfo;        
        private DataTable dtInfo;  
        private FormBrowse oBrowse;
        /// <summary>
        /// Browse string split on '|'. Index 0 is the main grid layout and index 1 is the detail
        /// layout, so the configured string needs at least one '|'.
        /// </summary>
        private string[] sFieldArrays;
        /// <summary>
        /// Kept after the first run so that refresh and the detail view reuse the same procedure
        /// and parameter values.
        /// </summary>
        private SqlCommand cmdQuery;
        private string FieldDetails = "";
        string sIp_gia = "";
        string sIp_gia_nt = "";
        string sIp_tien = "";
        string sIp_tien_nt = "";
        string sIp_sl = "";
        string sNum_separator;
        string Tk = "";
        DateTime ngay_ct1;
        DateTime ngay_ct2;
        /// <summary>
        /// Static and -1 until GenSql reads the report-form combo. A value of 0 picks the browse1
        /// layouts and any other value picks browse2.
        /// </summary>
        static int KindStyleReport = -1;
        public static string M_MA_NT0 = "VND";        
        public static string ReportID = "";
        public static string ReportGroup = "";
        Gltchd44Loc loc;

        /// <summary>
        /// Hands off to a new instance, so the per-report fields start empty on each launch.
        /// </summary>
        public override void Run()
        {
            Namespace = "Gltchd44";
            new StartUp().Show(Menu_Id);
        }
        public static string FcCaption => M_LAN == "V" ? "Ngoại tệ" : "Fc";
        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Mẫu " + M_MA_NT0 + "/Ngoại tệ";
                else
                    return "Report form " + M_MA_NT0 + "/Fc";
            }
        }
        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(id);
            #region Kiểm tra có thể thi hành
            // Replaces the VND default with the system option before the captions that use it are
            // read.
            M_MA_NT0 = (string)SysObj.GetOption("M_MA_NT0");
            // When hosted inside ZalnoVel the host keeps running; as a standalone process the
            // application shuts down.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }            
            // ReportID is later passed to ReportManager when F7 previews the report.
            ReportID = drCommandInfo["rep_file"].ToString();
            #endregion
            #region Khởi tạo giá trị
            // The option reads are wrapped so that a failure skips the remaining reads instead of
            // aborting the command; the unread format strings keep their empty defaults.
            try
            {
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
            }
            catch (Exception)
            {
            }            
            #endregion
            #region Kiểm tra giá trị trả về từ form
            loc = new Gltchd44Loc();            
            loc.XuLy = this;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString());
            if (M_LAN != "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            // Cancelling the filter dialog ends the command the same way as a missing
            // configuration row.
            if (!loc.ShowDialog())
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return ;
            }            
            #endregion
            #region Kiểm tra dữ liệu trả về            
            // dtInfo holds the chosen date range and is added as the second table of the F7
            // preview dataset.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            // GenSql reads the dialog's dates, form kind and filters, so it must follow
            // ShowDialog.
            GenSql();
            dsGltchd44 = Sql.ExcuteReader(cmdQuery);
            if (dsGltchd44 == null || dsGltchd44.Tables.Count == 0)
                return;            
            dtInfo.Rows.Add(ngay_ct1, ngay_ct2);           
            if (M_LAN == "V")
                if(KindStyleReport == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (KindStyleReport == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string arr = sFieldArrays[0];
            FieldDetails = sFieldArrays[1];
            // Verify only writes a debug line for each layout field that is missing from the grid
            // table; it does not change the layout string.
            Verify(dsGltchd44.Tables[dsGltchd44.Tables.Count - 1], arr);

            // Each row of the second-to-last table replaces a {name} placeholder with its ghi_chu
            // text. For example, replace 'tk' with ghi_chu '131' turns '{tk}' into '131'. Rows
            // with an empty ghi_chu leave their placeholder unchanged.
            for (int i = 0; i < dsGltchd44.Tables[dsGltchd44.Tables.Count - 2].Rows.Count; i++)
            {
                String ghi_chu = dsGltchd44.Tables[dsGltchd44.Tables.Count - 2].Rows[i]["ghi_chu"].ToString();
                String replace2 = dsGltchd44.Tables[dsGltchd44.Tables.Count - 2].Rows[i]["replace"].ToString();
                if (!string.IsNullOrEmpty(ghi_chu))
                {
                    arr = arr.Replace("{" + replace2 + "}", ghi_chu);
                }
            }
            oBrowse = new FormBrowse(dsGltchd44.Tables[dsGltchd44.Tables.Count - 1].DefaultView, arr);            
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);            
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            // PreviewKeyDown also routes a plain F5 to the detail view, alongside the grid's own
            // F5 event.
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);            
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString().Trim());
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "Gltchd44Browse";
            // ShowDialog blocks until the grid closes; only then is a standalone process shut
            // down.
            oBrowse.ShowDialog();
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
            #endregion
        }

        /// <summary>
        /// Shows the existing filter dialog again rather than creating a new one. The focus request
        /// is queued at Background priority so it runs after the window becomes visible.
        /// </summary>
        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(()=> {
                loc.txtNgay_ct1.Focus();
            }), DispatcherPriority.Background);
            // The handler cancels every close and hides the window instead, so the same dialog and
            // its values stay alive. Each CTRL_L press adds one more such handler.
            loc.Closing += (object ss, System.ComponentModel.CancelEventArgs ee) => {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Checks a ';'-separated list of 'name:...' entries against the table's columns. The part
        /// before ':' must match a column name exactly and case-sensitively. A null or columnless
        /// table, or a null or empty list, returns at once.
        /// </summary>
        public static void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return;
            if (fieldList == null || fieldList.Length == 0)
                return;
            bool found = false;
            DataColumnCollection colCollection = data.Columns;
            String[] fields = fieldList.Split(";".ToCharArray());
            string[] parts;
            foreach (String s in fields)
            {
                parts = s.Split(":".ToCharArray());
                found = false;
                for (int i = 0; i < colCollection.Count; i++)
                {
                    if (colCollection[i].ColumnName == parts[0])
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    Debug.WriteLine(string.Format("Column {0} is invalid.", parts[0]));
            }
        }
        public void GenSql()
        {
            // Stores the dates in fields so that Show and the F7 preview can place them in dtInfo.
            ngay_ct1 = (DateTime)loc.M_NGAY_CT1;
            ngay_ct2 = (DateTime)loc.M_NGAY_CT2;
            // The combo value, converted to a number, chooses between the browse1 and browse2
            // layouts.
            KindStyleReport = Convert.ToInt16(loc.cbmau_bc.Value);
            // Clearing first keeps dtInfo at one row with the latest dates whenever GenSql reruns.
            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(ngay_ct1, ngay_ct2);            
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            // SmallDateTime parameters carry the dates with minute precision.
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = ngay_ct1;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = ngay_ct2;
            cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.GetAdvFilter();
            cmdQuery.Parameters.Add("@LocDh", SqlDbType.VarChar).Value = loc.GetDhFilter();
            // @Ma_hd stays empty for the summary list. The F5 detail view copies this command and
            // sets @Ma_hd to one ma_hd.
            cmdQuery.Parameters.Add("@Ma_hd", SqlDbType.VarChar).Value = "";
        }
        /// <summary>
        /// Re-executes the current cmdQuery, so a refresh uses the dates and filters from the last
        /// GenSql call. The active record's index is saved before rebinding and restored only while
        /// it is below the new record count.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            String filter = dsGltchd44.Tables[dsGltchd44.Tables.Count - 1].DefaultView.RowFilter;
            dsGltchd44 = Sql.ExcuteReader(cmdQuery);
            if (dsGltchd44 == null) return;
            DataRecord activeRecord = oBrowse.ActiveRecord;
            int recordIndex = 0;
            if (activeRecord != null)
                recordIndex = activeRecord.Index;

            // The layout string is chosen again from KindStyleReport as it stands now, and its
            // placeholders are substituted from the new result.
            if (M_LAN == "V")
                if (KindStyleReport == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (KindStyleReport == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string arr = sFieldArrays[0];

            for (int i = 0; i < dsGltchd44.Tables[dsGltchd44.Tables.Count - 2].Rows.Count; i++)
            {
                String ghi_chu = dsGltchd44.Tables[dsGltchd44.Tables.Count - 2].Rows[i]["ghi_chu"].ToString();
                String replace2 = dsGltchd44.Tables[dsGltchd44.Tables.Count - 2].Rows[i]["replace"].ToString();
                if (!string.IsNullOrEmpty(ghi_chu))
                {
                    arr = arr.Replace("{" + replace2 + "}", ghi_chu);
                }
            }

            // The old field layouts are removed before the new one is added, so the grid keeps one
            // layout built from the substituted string and the new table.
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, arr, dsGltchd44.Tables[dsGltchd44.Tables.Count - 1]);
            oBrowse.DataGrid.FieldLayouts.Add(fl);
            SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, arr);
            oBrowse.DataGrid.DataSource = dsGltchd44.Tables[dsGltchd44.Tables.Count - 1].DefaultView;
            // Old summary definitions are dropped here; UpdateSumaryFields then rebuilds the
            // totals for the new data.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            if (recordIndex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[recordIndex];
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }
        /// <summary>
        /// Returns part 0 of the browse string when isDetail is 0, and part 1 for any other value.
        /// M_LAN "V" uses the Vbrowse strings and every other language uses Ebrowse. A kindReport
        /// other than 0 or 1 returns an empty string.
        /// </summary>
        private string fieldShow(int kindReport, int isDetail)
        {
            String result = string.Empty;
            String[] arrF = new String[2];
            switch (M_LAN)
            {
                default:
                    switch (kindReport)
                    {
                        case 0:
                            arrF = drCommandInfo["Ebrowse1"].ToString().Split(new char[] { '|' });
                            if (isDetail == 0)
                                result = arrF[0];
                            else result = arrF[1];
                            break;
                        case 1:
                            arrF = drCommandInfo["Ebrowse2"].ToString().Split(new char[] { '|' });
                            if (isDetail == 0)
                                result = arrF[0];
                            else result = arrF[1];
                            break;
                    }
                    break;
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            arrF = drCommandInfo["Vbrowse1"].ToString().Split(new char[] { '|' });
                            if (isDetail == 0)
                                result = arrF[0];
                            else result = arrF[1];
                            break;
                        case 1:
                            arrF = drCommandInfo["Vbrowse2"].ToString().Split(new char[] { '|' });
                            if (isDetail == 0)
                                result = arrF[0];
                            else result = arrF[1];
                            break;
                    }
                    break;
            }
            return result;
        }
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The state of F5 is read from Keyboard rather than from e.Key. Holding any modifier
            // stops the call.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                _browser_F5(null, null);
        }
        private void _browser_F5(object sender, EventArgs e)
        {
            // Only real data records open a detail view; summary or group rows return at once.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;

            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (record.DataItemIndex < 0)
                return;
            string ma_hd = (record.DataItem as System.Data.DataRowView)["ma_hd"].ToString();
            // Builds a new command whose parameters are copied by name, type and value, so
            // cmdQuery keeps its empty @Ma_hd for later refreshes.
            var query = new SqlCommand(cmdQuery.CommandText);
            query.CommandType = cmdQuery.CommandType;
            foreach (SqlParameter item in cmdQuery.Parameters)
                query.Parameters.Add(item.ParameterName, item.SqlDbType).Value = item.Value;
            query.Parameters["@Ma_hd"].Value = ma_hd.Trim();

            var ds = Sql.ExcuteReader(query);
            // The detail call must return line rows in table 0 and the opening balance in table 1.
            if (ds == null || ds.Tables.Count < 2)
                return;

            var so_du = SoDu.From(ds);
            // The detail grid uses part 1 of the browse string for the selected report form.
            var _browser = new FormBrowse(ds.Tables[0].DefaultView, fieldShow(int.Parse(loc.cbmau_bc.Value.ToString()), 1));
            var sValue = "";
            // The label names the positive side: debit when No_dk is above 0, otherwise credit
            // when Co_dk is above 0, otherwise a plain opening balance.
            sValue = "Số dư " + (so_du.No_dk > decimal.Zero ? "nợ " : so_du.Co_dk > decimal.Zero ? "có " : "") + "đầu kỳ:";
            if (M_LAN != "V")
                sValue = so_du.No_dk > decimal.Zero ? "Opening debit balanace:" : so_du.Co_dk > decimal.Zero ? "Opening credit balance:" : "Opening balance:";
            #region _browser.AddValueSummary
            // Three summary rows follow in order: opening, period totals and closing. Each row
            // puts its label under dien_giai and its amounts under the four ps_ columns, with base
            // amounts formatted by ToN0 and foreign-currency amounts by ToN1.
            _browser.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_no_nt", "ps_co", "ps_co_nt" }
                , new string[]{
                    sValue,
                    ToN0(so_du.No_dk),
                    ToN1(so_du.No_dk_nt),
                    ToN0(so_du.Co_dk),
                    ToN1(so_du.Co_dk_nt)
                });
            _browser.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_no_nt", "ps_co", "ps_co_nt" }
                , new string[]{
                    (M_LAN == "V"?"Tổng phát sinh trong kỳ:":"Total arising amount:"),
                    ToN0(so_du.Ps_no),
                    ToN1(so_du.Ps_no_nt),
                    ToN0(so_du.Ps_co),
                    ToN1(so_du.Ps_co_nt)
                });
            sValue = "Số dư " + (so_du.No_ck > decimal.Zero ? "nợ " : so_du.Co_ck > decimal.Zero ? "có " : "") + "cuối kỳ:";
            if (M_LAN != "V")
                sValue = so_du.No_ck > decimal.Zero ? "Closing debit balanace:" : so_du.Co_ck > decimal.Zero ? "Closing credit balance:" : "Closing balance:";
            _browser.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_no_nt", "ps_co", "ps_co_nt" }
                , new string[]{
                    sValue,
                    ToN0(so_du.No_ck),
                    ToN1(so_du.No_ck_nt),
                    ToN0(so_du.Co_ck),
                    ToN1(so_du.Co_ck_nt)
                });
            #endregion
            // The title joins the configured bar or bar2 text, the trimmed ma_hd and the row's
            // dien_giai, for example "Title: HD01 - text".
            var caption = SysFunc.Cat_Dau(record.Cells["dien_giai"].Value.ToString().Trim());
            if (M_LAN == "V")
                caption = String.Format(drCommandInfo["bar"]?.ToString() + ": {0} - {1}", ma_hd.Trim(), caption);
            else
                caption = String.Format(drCommandInfo["bar2"]?.ToString() + ": {0} - {1}", ma_hd.Trim(), caption);

            _browser.frmBrw.Title = SysFunc.Cat_Dau(caption);
            _browser.frmBrw.LanguageID = "Gltchd44Detail";
            _browser.ShowDialog();
        }
        /// <summary>
        /// Formats base-currency amounts with the M_IP_TIEN format string read in Show.
        /// </summary>
        private String ToN0(decimal value)
        {
            return value.ToString(sIp_tien);
        }
        /// <summary>
        /// Formats foreign-currency amounts with the M_IP_TIEN_NT format string.
        /// </summary>
        private String ToN1(decimal value)
        {
            return value.ToString(sIp_tien_nt);
        }
        /// <summary>
        /// The dataset sent to preview, ds1, holds the grid table's rows whose stt is not 0 as its
        /// first table, followed by a copy of dtInfo.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            DataTable oData = null;
            DataSet ds = new DataSet();
            // Copy keeps the rows when the first result table has any; otherwise Clone gives the
            // same columns with no rows.
            if (dsGltchd44.Tables[0].Rows.Count > 0)
                oData = dsGltchd44.Tables[dsGltchd44.Tables.Count - 1].Copy();
            else
                oData = dsGltchd44.Tables[dsGltchd44.Tables.Count - 1].Clone();
            ds.Tables.Add(oData);
            // The report manager is picked by report file, current form kind and group.
            ReportManager mr = new ReportManager(ReportID, KindStyleReport, ReportGroup);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, 0);
            var dr = dsGltchd44.Tables[dsGltchd44.Tables.Count - 1].Select("stt<>0");
            DataSet ds1 = new DataSet();
            DataTable oData1;
            // CopyToDataTable throws on an empty sequence. When no row matches, an empty 'detail'
            // table is built instead, with the same column names, all typed as string.
            if (dr.Any().ToString()!="False")
                oData1 = dr.CopyToDataTable();
            else
            {
                oData1 = new DataTable("detail");
                for (int i = 0; i < dsGltchd44.Tables[dsGltchd44.Tables.Count - 1].Columns.Count; i++)
                {
                    oData1.Columns.Add(dsGltchd44.Tables[dsGltchd44.Tables.Count - 1].Columns[i].ColumnName);
                }
                oData1.NewRow();
            }
            ds1.Tables.Add(oData1);
            ds1.Tables.Add(dtInfo.Copy());
            mr.Preview(ds1);
        }
    }

    /// <summary>
    /// Số dư
    /// </summary>
    internal class SoDu
    {
        /// <summary>
        /// Base-currency amounts, each with an _nt foreign-currency counterpart, for the opening
        /// (dk), period (ps) and closing (ck) balances.
        /// </summary>
        public decimal No_dk = 0;
        public decimal No_dk_nt = 0;
        public decimal Co_dk = 0;
        public decimal Co_dk_nt = 0;
        public decimal Ps_no = 0;
        public decimal Ps_no_nt = 0;
        public decimal Ps_co = 0;
        public decimal Ps_co_nt = 0;
        public decimal No_ck = 0;
        public decimal No_ck_nt = 0;
        public decimal Co_ck = 0;
        public decimal Co_ck_nt = 0;

        /// <summary>
        /// Loads the arising totals from table 0 and the opening balance from table 1, then derives
        /// the closing balance. A null dataset or one with fewer than two tables returns all zeros.
        /// </summary>
        public static SoDu From(DataSet ds)
        {
            var soDu = new SoDu();
            if (ds == null || ds.Tables.Count < 2)
                return soDu;
            soDu.LoadArising(ds.Tables[0]);
            soDu.LoadOpening(ds.Tables[1]);
            soDu.CalClosing();
            return soDu;
        }
        /// <summary>
        /// Only the first row is read; an empty table means zero opening balances.
        /// </summary>
        private void LoadOpening(DataTable data)
        {
            if (data.Rows.Count == 0)
                No_dk = No_dk_nt = Co_dk = Co_dk_nt = 0;
            else
            {
                var row = data.Rows[0];
                this.No_dk = ToDec(row["du_no00"]);
                No_dk_nt = ToDec(row["du_no_nt00"]);
                Co_dk = ToDec(row["du_co00"]);
                Co_dk_nt = ToDec(row["du_co_nt00"]);
            }
        }
        private void LoadArising(DataTable data)
        {
            if (data.Rows.Count == 0)
                Ps_no = Ps_no_nt = Ps_co = Ps_co_nt = 0;
            else
            {
                // Grouping by Substring(0,0) gives every row the same empty key. All rows fall
                // into one group, so the loop below runs once and assigns the table totals.
                var group = from p in data.AsEnumerable()
                            group p by p.Field<string>("ma_hd").Substring(0,0) into g
                            select new
                            {
                                Ps_no = g.Sum(x => ToDec(x["ps_no"])),
                                Ps_no_nt = g.Sum(x => ToDec(x["ps_no_nt"])),
                                Ps_co = g.Sum(x => ToDec(x["ps_co"])),
                                Ps_co_nt = g.Sum(x => ToDec(x["ps_co_nt"])),
                            };
                foreach (var item in group)
                {
                    this.Ps_no = item.Ps_no;
                    Ps_no_nt = item.Ps_no_nt;
                    Ps_co = item.Ps_co;
                    Ps_co_nt = item.Ps_co_nt;
                }
            }
        }
        private void CalClosing()
        {
            // The closing net is opening debit minus opening credit plus period debits minus
            // period credits, and a negative net moves to the credit side. For example, No_dk 100,
            // Co_dk 0, Ps_no 50 and Ps_co 200 give -50, so Co_ck becomes 50 and No_ck 0. Base and
            // foreign amounts are netted separately, so they can land on different sides.
            No_ck = No_dk - Co_dk + Ps_no - Ps_co;
            No_ck_nt = No_dk_nt - Co_dk_nt + Ps_no_nt - Ps_co_nt;
            Co_ck = Co_ck_nt = 0;
            if (No_ck < decimal.Zero)
            {
                Co_ck = -No_ck;
                this.No_ck = 0;
            }
            if (No_ck_nt < decimal.Zero)
            {
                Co_ck_nt = -No_ck_nt;
                No_ck_nt = 0;
            }
        }
        /// <summary>
        /// Null or DBNull counts as zero. The unboxing cast needs a boxed decimal, so any other
        /// numeric type throws InvalidCastException.
        /// </summary>
        static decimal ToDec(object value)
        {
            if (value == null || value is DBNull)
                return decimal.Zero;
            return (decimal)value;
        }
    }
}
