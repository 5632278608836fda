/*
 * Runs a report screen that asks for a date, a period and a unit filter, calls a stored procedure,
 * and shows the returned rows in a grid. Run calls Show, which loads options and the command row,
 * opens the filter window bound to dtFilter, has GenSql build cmdQuery from that window's
 * controls, runs it, checks that the two total rows agree, then opens the browser grid modally and
 * ends the process when it closes. The report data set, the saved command, the browse definition
 * and the filter window live in fields that the key handlers share, so Show must finish its setup
 * before any handler fires. The CTRL_R handler reruns the saved command and rebuilds the grid, and
 * CTRL_L reopens the filter window. F5 opens a drill-down with opening, movement and closing
 * balances for the active row's account, the F7 handler builds a print data set, and F10 switches
 * between all rows and rows with in_ck = 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using StringBrowseCompare = Gltca99T.StringBrowseCompare;

namespace TrialBalance
{
    /// <summary>
    /// Entry class for the report. Run is the override that starts everything, and nearly all state
    /// sits in static fields that Show fills in before the grid opens.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// True leaves the DataView RowFilter empty, and false restricts it to "in_ck = 1". Show
        /// applies it once, and ShowOption toggles it afterwards.
        /// </summary>
        private bool bIsShowAll = true;
        /// <summary>
        /// The filter window is kept after Show hides it. GenSql reads its controls, and the CTRL_L
        /// handler makes it visible again.
        /// </summary>
        private FilterWindow loc = null;

        // gia tri tong tai san : "270"; tong nguon von: "440"
        private string sTong_ts = "270";
        /// <summary>
        /// Show replaces both codes when loc.DecisionNumber holds a ':' followed by two
        /// '/'-separated parts. They are then used as ma_so prefixes to find the two total rows.
        /// </summary>
        private string sTong_nv = "440";

        /// <summary>
        /// Show adds the columns and the one row. GenSql reads chon_mau from Rows[0] and
        /// _browser_F5 reads mau_bc. The table is also appended to dsGltcbdv after the procedure's
        /// own tables.
        /// </summary>
        private static DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// Result of the stored procedure. Table 0 holds the report rows, the first cell of table 1
        /// holds the ';'-separated pivot field list, and the first cell of table 2 holds the start
        /// date that F5 uses. Appended tables such as dtFilter follow these.
        /// </summary>
        private static DataSet dsGltcbdv;
        /// <summary>
        /// Command row read in Show. Its columns Vbrowse1/2, Ebrowse1/2, Title, Title2 and
        /// store_proc drive the browse definition, the window titles and the procedure name.
        /// </summary>
        public static DataRow drCommandInfo;

        /// <summary>
        /// Main grid browser created in Show. Every handler below reaches the grid through it.
        /// </summary>
        public static FormBrowse oBrowse;

        /// <summary>
        /// Print header table with one row (ngay_ct, kieu_in "1", the period choice, pagenum "0").
        /// The F7 handler copies it into the print data set as table 0.
        /// </summary>
        private static DataTable dtInfo;

        /// <summary>
        /// Table 0 of dsGltcbdv. Its DefaultView is the grid's data source, so a RowFilter change
        /// shows up in the grid at once.
        /// </summary>
        private static DataTable dtGltcbdv;
        /// <summary>
        /// Built by GenSql and kept so that the CTRL_R handler can run the same query again.
        /// </summary>
        private static SqlCommand cmdQuery;
        /// <summary>
        /// Set as a side effect of GetStringBrowse: the pivot list split on ';' and sorted.
        /// </summary>
        public static string[] pivotFields;
        /// <summary>
        /// Browse definition split on '|'. Part 0 is the grid field list with a {0} placeholder,
        /// part 1 is the drill-down grid's field list, and parts 2 and 3 feed TemplateFields and
        /// UnitFields, so the definition needs at least four parts.
        /// </summary>
        private static string[] sFieldArrays;

        // fix column
        public static int fixCount = 2;
        /// <summary>
        /// DataGrid_RecordActivated toggles editing on fields fixCount to fixCount + unitCount - 1.
        /// GenSql sets unitCount to the number of ';'-separated unit codes plus one: "A;B" gives 3,
        /// which is fields 2, 3 and 4.
        /// </summary>
        public static int unitCount = 1;
        
        DateTime _ngay_ct;

        #region - Variables -
        /// <summary>
        /// Report-wide values read from system options in Show. M_ma_nt0 keeps "VND" only until
        /// Show reads M_MA_NT0.
        /// </summary>
        public static string M_MAU_TT_QD = "";
        public static string M_ma_nt0 = "VND";
        /// <summary>
        /// Number format strings from system options. _browser_F5 passes sIp_tien and sIp_tien_nt
        /// to decimal.ToString to format the drill-down totals.
        /// </summary>
        static string sIp_gia;
        static string sIp_gia_nt;
        static string sIp_tien;
        static string sIp_tien_nt;
        static string sIp_sl;
        static string _ma_dvcs = "";
        static string sNum_separator;
        /// <summary>
        /// Show sets this to 0. While it is 0, the *browse1 definitions are chosen and
        /// ConvertStringBrowse drops the A and T_A pivot columns.
        /// </summary>
        static int mau_bc_nt = 0;

        /// <summary>
        /// Parts 2 and 3 of the first browse definition, stored by Show before the filter window
        /// opens.
        /// </summary>
        public static string TemplateFields = "";
        public static string UnitFields = "";
        
        /// <summary>
        /// System variable M_NGAY_KY1, read inside the same try block as the format options.
        /// </summary>
        public static DateTime M_ngay_ct0;
        
        #endregion -Variables-
        #region - StartUp 1 -
        /// <summary>
        /// Namespace is set before Show so that anything resolved through the base class during
        /// Show sees it.
        /// </summary>
        public override void Run()
        {
            Namespace = "Gltcbdv";
            Show(JalroTra.StartupBase.Menu_Id);
        }

        #endregion -StartUp 1-

        #region - Show -
        /// <summary>
        /// Runs the whole report. It loads options and the command row, prepares dtInfo and
        /// dtFilter, shows the filter window modally, builds and runs the query, checks the totals,
        /// and then opens the grid. The process exits when the filter is cancelled, when the query
        /// returns nothing, or when the grid closes.
        /// </summary>
        private void Show(string id)
        {
            // Khai bao bien
            M_MAU_TT_QD = ((object)SysObj.GetOption("M_MAU_TT_QD")).ToString();
            // Options are read before this check, so an unknown menu id still reads them and then
            // returns without any window.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            String sTen_gd = ((object)SysObj.GetOption("M_TEN_GD")).ToString();
            String sTen_ktt = ((object)SysObj.GetOption("M_TEN_KTT")).ToString();
            // With no command row there is nothing to build a query or a grid from, so Run ends
            // quietly.
            if ((drCommandInfo == null) || (drCommandInfo.ItemArray.Length == 0))
            {
                return;
            }
            #region - create info datatable rows -

            // An exception from any read here, such as a cast of a non-string option, skips the
            // remaining reads and is ignored. The fields that were not reached keep their earlier
            // values.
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
            catch (Exception ex) { }

            

            
            // dtInfo gets one row later, once the period choice is known from the filter window.
            dtInfo = new DataTable("tbInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add("kieu_in");
            dtInfo.Columns.Add("kieu_ngay");
            dtInfo.Columns.Add("pagenum");

            _ngay_ct = DateTime.Now.Date;

            // These columns back the filter window through DataContext. The default row is today,
            // 1, 1, 1 and "Gltcbdv", and chon_mau becomes the @Mau parameter.
            dtFilter.Columns.AddRange(new DataColumn[] { 
                new DataColumn("ngay_ct", typeof(DateTime)),
                new DataColumn("bu_truct", typeof(int)),
                new DataColumn("bu_tru", typeof(int)),
                new DataColumn("mau_bc", typeof(int)),
                new DataColumn("chon_mau", typeof(string))
            });
            
            dtFilter.Rows.Add(_ngay_ct, 1, 1, 1, "Gltcbdv");
            #endregion - create info datatable rows -

            // This first split is only needed for parts 2 and 3. The grid's field list is split
            // again after the query.
            if (M_LAN == "V")
                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            TemplateFields = sFieldArrays[2];
            UnitFields = sFieldArrays[3];

            // The window is bound to dtFilter and gets a reference to this object through Xuly.
            loc = new FilterWindow();
            loc.DataContext = dtFilter;
            loc.Xuly = this;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            // show local window
            if (loc.ShowDialog() == false)
            {
                // ShowDialog returns bool?, so only an explicit false ends the process here. A
                // null result carries on to the query.
                Environment.Exit(0);
                return;
            }

            // tinh ngay_ct0 -> ngay_ct -> de xuat report
            GenSql();

            // query report data
            dsGltcbdv = SysObj.ExcuteReader(cmdQuery);

            // With no result set the report cannot be shown, so the process ends instead of
            // opening an empty grid.
            if (dsGltcbdv == null || dsGltcbdv.Tables.Count == 0)
            {
                Environment.Exit(0);
                return;
            }

            // dtFilter is appended after the procedure's tables. The CTRL_R handler relies on this
            // when it moves every table past the new result count into the new data set.
            dtGltcbdv = dsGltcbdv.Tables[0];
            dsGltcbdv.Tables.Add(dtFilter);
            

            #region - create print look -
           // kieu_ngay stores the raw period choice text ("1" to "4") from txtKyBc.
           dtInfo.Rows.Add(_ngay_ct, "1", loc.txtKyBc.Text, "0");


            // Fixing this at 0 means the *browse1 definitions are picked below and the
            // foreign-currency pivot columns stay hidden.
            mau_bc_nt = 0;

            // cat xau tong tai san, nguon von tu tt_qd
            string[] tt_qd00 = loc.DecisionNumber.Split(':');
            // Example: a DecisionNumber of "X: 280/450" splits on ':' into "X" and " 280/450",
            // then on '/' into "280" and "450", which become the two prefixes. Only the segment
            // after the first ':' is read.
            if (tt_qd00.Length > 1)
            {
                // If there is no '/' part, the defaults "270" and "440" stay in force.
                string[] tt_qd0 = tt_qd00[1].Split('/');
                if (tt_qd0.Length > 1)
                {
                    sTong_ts = tt_qd0[0].Trim();
                    sTong_nv = tt_qd0[1].Trim();
                }
            }

            // check tong tai san, nguon von
            var r1 = dtGltcbdv.Select("ma_so LIKE '" + sTong_ts + "%'");
            // Select returns every row whose ma_so starts with the prefix, and only the first
            // match of each is compared below.
            var r2 = dtGltcbdv.Select("ma_so LIKE '" + sTong_nv + "%'");
            // Both the tien and tien0 values of the two total rows must be equal, otherwise
            // message 2270 is shown. When either row is missing, message 2275 is shown instead.
            // The casts assume both cells hold non-null decimals.
            if (r1.Any() && r2.Any())
            {
                var tien_1 = (decimal)r1[0]["tien"];
                var tien_2 = (decimal)r2[0]["tien"];
                var tien0_1 = (decimal)r1[0]["tien0"];
                var tien0_2 = (decimal)r2[0]["tien0"];
                
                if (tien_1 != tien_2 || tien0_1 != tien0_2)
                    loc.HienMessage(2270, "Tổng tài sản không bằng tổng nguồn vốn!");
                
            }
            else
               loc.HienMessage(2275, "Tổng tài sản không bằng tổng nguồn vốn!");
            #endregion
            
            // hide filter
            loc.Hide();
            
            // is show all rows
            if (bIsShowAll)
                dtGltcbdv.DefaultView.RowFilter = "";
            else
                dtGltcbdv.DefaultView.RowFilter = "in_ck = 1";
            
            // The F7 handler names its print detail table "tbDetail" too.
            dtGltcbdv.TableName = "tbDetail";
            // Brow Definiton
            if (M_LAN == "V")
            {
                    // mau_bc_nt was set to 0 above, so this picks Vbrowse1 (or Ebrowse1 in the
                    // other branch).
                    if (mau_bc_nt == 0)
                        sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                    else
                        sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            }
            else
            {
                if (mau_bc_nt == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            }
            // "{0}:0" is replaced before "{0}", so a placeholder with the ":0" suffix is swapped
            // out whole rather than leaving ":0" behind. Table 1 supplies the pivot list.
            string Fields = sFieldArrays[0].Replace("{0}:0", GetStringBrowse(dsGltcbdv.Tables[1]));
            Fields = Fields.Replace("{0}", GetStringBrowse(dsGltcbdv.Tables[1]));
            Debug.WriteLine(Fields, "Fields");

                // The grid is built on the DefaultView, which is how later RowFilter changes reach
                // it.
                oBrowse = new FormBrowse(SysObj, dtGltcbdv.DefaultView, Fields);

            // These handlers read the shared fields set above (cmdQuery, dsGltcbdv, sFieldArrays),
            // which is why they are attached only after the query has run.
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.CTRL_L += oBrowse_CTRL_L;

            
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            // DataGrid_Loaded attaches its row-styling hook and then detaches itself, so that hook
            // is added once.
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
            oBrowse.DataGrid.Loaded += DataGrid_Loaded;

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            
            // This grid-level filter keeps records with in_ck equal to 1. It sits on the grid
            // layout and does not depend on the DataView RowFilter that bIsShowAll controls.
            Infragistics.Windows.DataPresenter.RecordFilter recordFilter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            recordFilter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

            oBrowse.frmBrw.LanguageID = "GltcbdvBrowse";
            // ShowDialog blocks until the grid closes, and the process then exits.
            oBrowse.ShowDialog();
            Environment.Exit(0);
        }

        /// <summary>
        /// Shows the hidden filter window again without a modal loop. The focus call is queued at
        /// Background priority so that it runs after the window has become visible and been laid
        /// out.
        /// </summary>
        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.txtNgay_ct.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void GenSql()
        {

            // The cast needs txtNgay_ct to hold a DateTime. A null value throws here.
            _ngay_ct = (DateTime)loc.txtNgay_ct.Value;
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();
            // Split always yields at least one element, so an empty unit text gives unitCount 2,
            // and "A;B" gives 3.
            unitCount = _ma_dvcs.Split(';').Length + 1;

            DateTime ngay_ct0 = DateTime.Now;
            //For comum date
            string sKyBc = loc.txtKyBc.Text;
            switch (sKyBc)
            {
                case "1":
                    ngay_ct0 = GetBeginPeriod(1, _ngay_ct);
                    break;
                case "2":
                    ngay_ct0 = GetBeginPeriod(3, _ngay_ct);
                    break;
                case "3":
                    ngay_ct0 = GetBeginPeriod(6, _ngay_ct);
                    break;
                case "4":
                    ngay_ct0 = GetBeginPeriod(12, _ngay_ct);
                    break;
            }

            // A new command is built on each call. The CTRL_R handler reuses whichever command was
            // built last.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = ngay_ct0;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct;
            
            // Rows[0] is the single row Show added, which the filter window edits through its
            // binding.
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = dtFilter.Rows[0]["chon_mau"].ToString().Trim();

            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs;

            // @Advance is sent only for a non-empty filter that does not contain "1=1". Otherwise
            // the procedure gets no such parameter at all.
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
        }

        /// <summary>
        /// Starts at the period start from NgayTC.GetStartDate and steps forward in blocks of
        /// nMonthForward months until the block holds Ngay_ct. Example: with a start on the first
        /// day of month 1, blocks of 3, and a date in month 5, the blocks are months 1–3 and then
        /// 4–6, so the result is the first day of month 4. The block only moves forward, so the
        /// date must not fall before the start.
        /// </summary>
        public DateTime GetBeginPeriod(int nMonthForward, DateTime Ngay_ct)
        {
            DateTime begin_period = NgayTC.GetStartDate(Ngay_ct);
            DateTime end_period = begin_period.AddMonths(nMonthForward).AddDays(-1);
            while (Ngay_ct.CompareTo(begin_period) < 0 || Ngay_ct.CompareTo(end_period) > 0)
            {
                begin_period = begin_period.AddMonths(nMonthForward);
                end_period = begin_period.AddMonths(nMonthForward).AddDays(-1);
            }
            return begin_period;
        }
        #endregion - Show -

        #region - Get String Browse -
        /// <summary>
        /// Builds the pivot part of the grid field list. An empty table or an empty first cell
        /// gives "". Otherwise the list is split on ';', sorted with StringBrowseCompare, converted
        /// item by item, and one leading ';' is removed. pivotFields is stored as a side effect.
        /// </summary>
        private string GetStringBrowse(DataTable dataTable)
        {
            if (dataTable.Rows.Count == 0)
                return "";

            string fieldPivot = dataTable.Rows[0][0].ToString();
            if (fieldPivot == "")
                return "";
            string str = "";
            pivotFields = fieldPivot.Split(';');
            // fix display multi so_du_no & so_du_co
            Array.Sort(pivotFields, new StringBrowseCompare());

            foreach (var item in pivotFields)
            {
                // Items are trimmed first, because ConvertStringBrowse takes its prefixes by
                // character position.
                str += ConvertStringBrowse(item.Trim());
            }
            return str.StartsWith(";") ? str.Substring(1) : str;
        }

        /// <summary>
        /// Turns one pivot item into a ";name:H=header:format:..." column entry, or into "" to hide
        /// it. The first character chooses the case: "B100" gives ";B100:H=100:N0:I0:130", A items
        /// appear only when mau_bc_nt is not 0, and C or D items are dropped. Any other item is
        /// matched on characters 1 to 3 (such as "T_B" for a total column), so it must have at
        /// least four characters.
        /// </summary>
        private string ConvertStringBrowse(string item)
        {
            string dataField = item.Substring(0, 1);
            string str = ";" + item + ":H=";
            switch (dataField)
            {
                case "A":
                    // N1 is used for the foreign-currency column and N0 for the B case.
                    if (mau_bc_nt == 0)
                        return "";
                    else
                        if (M_LAN == "V")
                            str += item.Substring(1) + " (n.tệ):N1:I0:130";
                        else
                            str += item.Substring(1) + " (FC):N1:I0:130";
                    return str;
                case "B":
                    if (M_LAN == "V")
                        str += item.Substring(1) + ":N0:I0:130";
                    else
                        str += item.Substring(1) + ":N0:I0:130";
                    return str;
                case "C":
                    return "";
                case "D":
                    return "";
                default:
                    break;
            }
            // fix display multi so_du_no & so_du_co
            dataField = item.Substring(1, 3);
            switch (dataField)
            {
                case "T_A":
                    if (mau_bc_nt == 0)
                        return "";
                    else
                        if (M_LAN == "V")
                            str += "Tổng cộng (n.tệ):N1:I0:130";
                        else
                            str += "Total (FC):N1:I0:130";
                    break;
                case "T_B":
                    if (M_LAN == "V")
                        str += "Tổng cộng:N0:I0:130";
                    else
                        str += "Total:N0:I0:130";
                    break;
                case "T_C":
                    return "";
                case "T_D":
                    return "";
                default:
                    return "";
            }
            return str;
        }
        #endregion - Get String Browse -

        #region - B_Browse Events -

        private void StartUp_Click(object sender, RoutedEventArgs e)
        {
            ShowOption();
        }

        private void oBrowse_F11(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Attaches a RecordsInViewChanged hook that sets each visible data row to bold when its
        /// "bold" column reads "1", and to normal otherwise. It then reapplies the form's language.
        /// The Loaded handler detaches itself at the end so the hook is attached once.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            JalroTra.BasicGridView grid = (JalroTra.BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord dataRecord = grid.Records[i] as DataRecord;
                    if (dataRecord != null)
                    {
                        RecordPresenter rc = RecordPresenter.FromRecord(dataRecord);
                        if (rc != null && dataRecord.RecordType == RecordType.DataRecord)
                        {
                            // DataItem is a DataRowView because the grid is bound to a DataView.
                            // The "bold" value is compared as text.
                            if (((dataRecord.DataItem as System.Data.DataRowView)["bold"]).ToString().Equals("1"))
                            {
                                rc.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                rc.FontWeight = FontWeights.Normal;
                            }
                        }
                    }
                }
                // Runs on every change of the records in view, after the rows have been restyled.
                oBrowse.frmBrw.ChangeLanguage();
            };

            grid.Loaded -= DataGrid_Loaded;
        }
        /// <summary>
        /// Reruns the saved cmdQuery and rebuilds the grid on the fresh result. If either the old
        /// or the new data set is null, the grid is left unchanged.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var ds = SysObj.ExcuteReader(cmdQuery);

            if (dsGltcbdv == null || ds == null)
                return;
             
            string Filter = dtGltcbdv.DefaultView.RowFilter;

            var ar = oBrowse.ActiveRecord;
            
            int ac_row = 0;
            if (ar != null)
                ac_row = ar.Index;

            // Moves the appended tables, such as Filter, from the old set to the new one. The
            // index is never incremented because RemoveAt shifts the next table into slot i.
            // Example: the new set has 3 tables and the old one 4, so only table 3 moves.
            for (int i = ds.Tables.Count; i < dsGltcbdv.Tables.Count; )
            {
                var dt0 = dsGltcbdv.Tables[i];
                dsGltcbdv.Tables.RemoveAt(i);
                ds.Tables.Add(dt0);
            }

            dsGltcbdv = ds;
            dtGltcbdv = dsGltcbdv.Tables[0];

            // Brow Definiton
            if (M_LAN == "V")
            {
                // mau_bc_nt is still 0 from Show, so the same *browse1 definition is rebuilt. The
                // pivot list can differ with the new table 1.
                if (mau_bc_nt == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            }
            else
            {
                if (mau_bc_nt == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            }
            string Fields = sFieldArrays[0].Replace("{0}:0", GetStringBrowse(dsGltcbdv.Tables[1]));
            Fields = Fields.Replace("{0}", GetStringBrowse(dsGltcbdv.Tables[1]));

            // The old layout is cleared because the new pivot list may add or remove columns. The
            // in_ck record filter has to be added again on the new layout.
            oBrowse.DataGrid.FieldLayouts.Clear();
            Infragistics.Windows.DataPresenter.FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, Fields, dtGltcbdv);
            oBrowse.DataGrid.FieldLayouts.Add(fl);
            LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, Fields);
            oBrowse.DataGrid.DataSource = dtGltcbdv.DefaultView;
            Infragistics.Windows.DataPresenter.RecordFilter recordFilter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            recordFilter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));
            // The old summary definitions are cleared before UpdateSumaryFields, so totals are not
            // stacked on top of those from the previous layout.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }

        /// <summary>
        /// Allows editing of the unit columns (fixCount onwards, unitCount of them) only when the
        /// activated row's ngoai_bang is the decimal 1. DBNull or any other value locks them, and a
        /// non-decimal value throws on the cast.
        /// </summary>
        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            XamDataGrid xamDataGrid = sender as XamDataGrid;
            if ((xamDataGrid.ActiveRecord == null) || (xamDataGrid.ActiveRecord.RecordType != RecordType.DataRecord))
                return;

            DataRecord row = (xamDataGrid.ActiveRecord as DataRecord);
            Object obj = row.Cells["ngoai_bang"].Value;
            
            for (int i = 0; i < unitCount; i++)
            {
                Field field = xamDataGrid.FieldLayouts[0].Fields[fixCount + i];
                field.Settings.AllowEdit = !(obj is DBNull) && ((decimal)obj) == 1;
            }
        }

        private void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid xamDataGrid = sender as XamDataGrid;

            string format = "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN"))) + "}";

            Style style = new Style(typeof(XamNumericEditor));
            Setter set1 = new Setter(XamMaskedEditor.MaskProperty, format);
            Setter set2 = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            Setter set3 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            style.Setters.Add(set1);
            style.Setters.Add(set2);
            style.Setters.Add(set3);

            DataTrigger dataTrigger = new DataTrigger();
            Binding binding = new Binding();
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            binding.Path = new PropertyPath("Record.Cells[ngoai_bang].Value", new object[0]);

            Setter setter = new Setter();
            setter.Property = ValueEditor.IsReadOnlyProperty;
            setter.Value = true;

            dataTrigger.Binding = binding;
            dataTrigger.Value = 0;
            dataTrigger.Setters.Add(setter);

            style.Triggers.Add(dataTrigger);
        }

        /// <summary>
        /// F10 with no modifier opens the view options. Digit and letter keys (D0 to Z in the Key
        /// enum) and number-pad digits put the active cell into edit mode so that typing starts
        /// editing, and F5 runs the drill-down. Keyboard.IsKeyDown reads the live key state, not
        /// e.Key.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F10) && Keyboard.Modifiers == ModifierKeys.None)
                ShowOption();

            // Without an active cell there is nothing to edit, and the F5 check below is skipped
            // as well.
            if (oBrowse.DataGrid.ActiveCell == null)
                return;

            if ((e.Key >= Key.D0 && e.Key <= Key.Z) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                if (oBrowse.DataGrid.ActiveCell != null)
                    CellValuePresenter.FromCell(oBrowse.DataGrid.ActiveCell).StartEditMode();
            }
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                _browser_F5(null, null);
            }
        }

        /// <summary>
        /// Opens the view options dialog with the current setting. If the setting is confirmed
        /// unchanged, nothing happens. A changed setting swaps the DataView RowFilter between empty
        /// and "in_ck = 1", and the grid updates through its DefaultView binding.
        /// </summary>
        private void ShowOption()
        {
            ViewOptionsWindow gltcbdvF10 = new ViewOptionsWindow();
            gltcbdvF10.IsShowAll = this.bIsShowAll;
            gltcbdvF10.Title = SysFunc.Cat_Dau("Kiểu xem");
            if (gltcbdvF10.ShowDialog())
            {
                if (gltcbdvF10.IsShowAll == this.bIsShowAll)
                    return;
                this.bIsShowAll = gltcbdvF10.IsShowAll;

                if (bIsShowAll)
                    dtGltcbdv.DefaultView.RowFilter = "";
                else
                    dtGltcbdv.DefaultView.RowFilter = "in_ck = 1";
            }
        }

        private void _browser_F5(object sender, EventArgs e)
        {

            if (oBrowse.ActiveRecord == null)
                return;

            CellCollection cells = oBrowse.ActiveRecord.Cells;
            string tk = cells["tk"].Value.ToString().Trim();
            // This is read before the empty-tk check, so table 2 must exist and hold a DateTime
            // even for rows without an account.
            DateTime num_bd = (DateTime)dsGltcbdv.Tables[2].Rows[0][0];
            if (tk.Length == 0)
                return;

            SqlCommand sqlCommand = new SqlCommand();
            // Rows are copied into #tmp with an IDENTITY column, so stt numbers the result in
            // ngay_ct, stt_ct_nkc, so_ct order before it is returned. The tk match is a prefix
            // match, so sub-accounts are included.
            sqlCommand.CommandText = "SELECT IDENTITY(INT,1,1) as stt, ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp " +
                                     " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh " +
                                     "WHERE ngay_ct BETWEEN @Ngay_ct1 AND @Ngay_ct2" +
                                     " AND ct00.tk LIKE @Tk + '%' AND dbo.InList(ct00.ma_dvcs, @Ma_dvcs, ',') = 1 " +
                                     "ORDER BY ngay_ct, stt_ct_nkc, so_ct; SELECT * FROM #tmp";
            sqlCommand.Parameters.Add("@Ngay_ct1", SqlDbType.DateTime).Value = num_bd.Date;
            sqlCommand.Parameters.Add("@Ngay_ct2", SqlDbType.DateTime).Value = _ngay_ct.Date;
            sqlCommand.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
            sqlCommand.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs;

            Debug.WriteLine(sqlCommand.CommandText);
            DataSet data00 = SysObj.ExcuteReader(sqlCommand);

            // Part 1 of the browse definition is the drill-down grid's field list.
            string title = sFieldArrays[1];
            FormBrowse formBrowser = new FormBrowse(SysObj, data00.Tables[0].DefaultView, title);
            formBrowser.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết " + tk);

            if (M_LAN != "V")
                formBrowser.frmBrw.Title = SysFunc.Cat_Dau("Detail " + tk);

            string khong_am = cells["khong_am"].Value.ToString().Trim();
            string ts_nv = cells["ts_nv"].Value.ToString().Trim();

            var dorsarel_no = cells["dorsarel_no"].Value.ToString().Trim();
            // A dorsarel_no of "1" uses the customer-level balance procedure with @istk_cn 0 and
            // groups by ma_kh below. Otherwise the account-level procedure is used.
            if (dorsarel_no == "1")
            {
                sqlCommand = new SqlCommand("dbo.Getsdkh");
                sqlCommand.Parameters.Add("@istk_cn", SqlDbType.Int).Value = 0;
            }
            else
                sqlCommand = new SqlCommand("dbo.Getsdtk");

            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.Parameters.Add("@Type", SqlDbType.Int).Value = 0;            
            sqlCommand.Parameters.Add("@Ngay_ct", SqlDbType.DateTime).Value = num_bd;
            // Single quotes in tk and the unit text are doubled because @Advance is a condition
            // string built by hand, not a parameter value.
            sqlCommand.Parameters.Add("@Advance", SqlDbType.VarChar).Value = String.Format(
                    "tk LIKE '{0}%' AND dbo.InList(ma_dvcs, '{1}', ',') = 1", tk.Replace("'", "''"), _ma_dvcs.Replace("'", "''"));

            var ds = SysObj.ExcuteReader(sqlCommand);
            Debug.WriteLine(sqlCommand.CommandText);
            object du_no000 = 0M;
            object du_co000 = 0M;
            object du_no_nt000 = 0M;
            object du_co_nt000 = 0M;

            // An empty or missing result means zero opening balances on both sides.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                du_co000 = du_no_nt000 = du_co_nt000 = du_no000 = 0M;
            }
            else
            {
                // First pass of the opening balance. Rows are grouped by customer and account when
                // dorsarel_no is "1", otherwise by account alone, because key1 is then "". Both
                // du_no00 and du_co00 take the same net (debit minus credit); the loop below
                // rewrites du_co00 from that net.
                var rows_du = from ck in ds.Tables[0].AsEnumerable()
                              group ck by new { key1 = (dorsarel_no == "1") ? ck["ma_kh"] : "", key2 = ck["tk"] } into g
                              select new
                              {
                                  ma_kh = g.Key.key1,
                                  tk = g.Key.key2,
                                  du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                  du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                  du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                                  du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00")))
                              };

                // ToDataTable turns the anonymous rows into a table with columns ma_kh, tk,
                // du_no00, du_co00, du_no_nt00 and du_co_nt00, so that the nets can be rewritten
                // in place.
                DataTable dt_du00 = ToDataTable(rows_du.ToList());

                // Moves each net to one side. A net of -50 becomes du_co00 50 with du_no00 0, and
                // a net of 30 stays du_no00 30 with du_co00 0.
                foreach (DataRow row in dt_du00.Rows)
                {
                    decimal t = Convert.ToDecimal(row["du_no00"]);
                    if (t < 0)
                    {
                        row["du_co00"] = -t;
                        row["du_no00"] = 0;
                    }
                    else
                        row["du_co00"] = 0;

                    decimal m = Convert.ToDecimal(row["du_no_nt00"]);
                    if (t < 0)
                    {
                        row["du_co_nt00"] = -m;
                        row["du_no_nt00"] = 0;
                    }
                    else
                        row["du_co_nt00"] = 0;
                }

                // Second grouping, by ma_kh and tk, or by tk alone when dorsarel_no is not "1".
                // Each side is recomputed as its own side minus the other: rows (30,0) and (0,50)
                // give du_no00 -20 and du_co00 20.
                var rows_du1 = from ck in dt_du00.AsEnumerable()
                               group ck by new { key1 = (dorsarel_no == "1") ? ck["ma_kh"] : ck["tk"], key2 = ck["tk"] } into g
                               select new
                               {
                                   ma_kh = g.Key.key1,
                                   tk = g.Key.key2,
                                   du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                   du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_co00"), x.Field<decimal>("du_no00"))),
                                   du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                                   du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_co_nt00"), x.Field<decimal>("du_no_nt00")))
                               };

                // Negative group values count as zero before totalling, so each group adds only to
                // the side it nets to. Groups netting +30 debit and 20 credit give du_no000 30 and
                // du_co000 20.
                du_no000 = rows_du1.Sum(x => (x.du_no00 < 0) ? 0 : x.du_no00);
                du_co000 = rows_du1.Sum(x => (x.du_co00 < 0) ? 0 : x.du_co00);
                du_no_nt000 = rows_du1.Sum(x => (x.du_no_nt00 < 0) ? 0 : x.du_no_nt00);
                du_co_nt000 = rows_du1.Sum(x => (x.du_co_nt00 < 0) ? 0 : x.du_co_nt00);
            }

            // num and num2 take the opening debit and credit, num4 the foreign-currency debit, and
            // num3 the foreign-currency credit.
            decimal num = 0M;
            decimal num2 = 0M;
            decimal num3 = 0M;
            decimal num4 = 0M;
            if (du_no000 != null && !(du_no000 is DBNull))
            {
                num = (decimal)du_no000;
            }
            if (du_co000 != null && !(du_co000 is DBNull))
            {
                num2 = (decimal)du_co000;
            }
            if (du_no_nt000 != null && !(du_no_nt000 is DBNull))
            {
                num4 = (decimal)du_no_nt000;
            }
            if (du_co_nt000 != null && !(du_co_nt000 is DBNull))
            {
                num3 = (decimal)du_co_nt000;
            }

            // Movement totals over the listed entries for the account prefix. With no matching
            // rows, Compute returns DBNull and the total stays 0.
            object obj = data00.Tables[0].Compute("Sum(ps_no)", "tk LIKE '" + tk + "%'");
            object obj2 = data00.Tables[0].Compute("Sum(ps_co)", "tk LIKE '" + tk + "%'");
            object obj3 = data00.Tables[0].Compute("Sum(ps_no_nt)", "tk LIKE '" + tk + "%'");
            object obj4 = data00.Tables[0].Compute("Sum(ps_co_nt)", "tk LIKE '" + tk + "%'");
            decimal num5 = 0M;
            decimal num6 = 0M;
            decimal num7 = 0M;
            decimal num8 = 0M;
            if (obj != null && !(obj is DBNull))
            {
                num5 = (decimal)obj;
            }
            if (obj2 != null && !(obj2 is DBNull))
            {
                num6 = (decimal)obj2;
            }
            if (obj3 != null && !(obj3 is DBNull))
            {
                num7 = (decimal)obj3;
            }
            if (obj4 != null && !(obj4 is DBNull))
            {
                num8 = (decimal)obj4;
            }

            // The closing balance repeats the opening computation with @Type 1 and the report
            // date.
            if (dorsarel_no == "1")
            {
                sqlCommand = new SqlCommand("dbo.Getsdkh");
                sqlCommand.Parameters.Add("@istk_cn", SqlDbType.Int).Value = 0;
            }
            else
                sqlCommand = new SqlCommand("dbo.Getsdtk");

            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.Parameters.Add("@Type", SqlDbType.Int).Value = 1;
            sqlCommand.Parameters.Add("@Ngay_ct", SqlDbType.DateTime).Value = (DateTime)_ngay_ct;
            sqlCommand.Parameters.Add("@Advance", SqlDbType.VarChar).Value = String.Format(
                    "tk LIKE '{0}%' AND dbo.InList(ma_dvcs, '{1}', ',') = 1", tk.Replace("'", "''"), _ma_dvcs.Replace("'", "''"));
            ds = SysObj.ExcuteReader(sqlCommand);
            Debug.WriteLine(sqlCommand.CommandText);

            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                du_co000 = du_no_nt000 = du_co_nt000 = du_no000 = 0M;
            }
            else
            {
                // The same two-pass grouping as for the opening balance, applied to the closing
                // result.
                var rows_du = from ck in ds.Tables[0].AsEnumerable()
                              group ck by new { key1 = (dorsarel_no == "1") ? ck["ma_kh"] : "", key2 = ck["tk"] } into g
                              select new
                              {
                                  ma_kh = g.Key.key1,
                                  tk = g.Key.key2,
                                  du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                  du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                  du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                                  du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00")))
                              };

                DataTable dt_du00 = ToDataTable(rows_du.ToList());

                foreach (DataRow row in dt_du00.Rows)
                {
                    decimal t = Convert.ToDecimal(row["du_no00"]);
                    if (t < 0)
                    {
                        row["du_co00"] = -t;
                        row["du_no00"] = 0;
                    }
                    else
                        row["du_co00"] = 0;

                    decimal m = Convert.ToDecimal(row["du_no_nt00"]);
                    if (t < 0)
                    {
                        row["du_co_nt00"] = -m;
                        row["du_no_nt00"] = 0;
                    }
                    else
                        row["du_co_nt00"] = 0;
                }

                var rows_du1 = from ck in dt_du00.AsEnumerable()
                               group ck by new { key1 = (dorsarel_no == "1") ? ck["ma_kh"] : ck["tk"], key2 = ck["tk"] } into g
                               select new
                               {
                                   ma_kh = g.Key.key1,
                                   tk = g.Key.key2,
                                   du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                   du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_co00"), x.Field<decimal>("du_no00"))),
                                   du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                                   du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_co_nt00"), x.Field<decimal>("du_no_nt00")))
                               };

                du_no000 = rows_du1.Sum(x => (x.du_no00 < 0) ? 0 : x.du_no00);
                du_co000 = rows_du1.Sum(x => (x.du_co00 < 0) ? 0 : x.du_co00);
                du_no_nt000 = rows_du1.Sum(x => (x.du_no_nt00 < 0) ? 0 : x.du_no_nt00);
                du_co_nt000 = rows_du1.Sum(x => (x.du_co_nt00 < 0) ? 0 : x.du_co_nt00);
            }

            // num9 and num10 take the closing debit and credit, num12 the foreign-currency debit,
            // and num11 the foreign-currency credit.
            decimal num9 = 0M;
            decimal num10 = 0M;
            decimal num11 = 0M;
            decimal num12 = 0M;
            if (du_no000 != null && !(du_no000 is DBNull))
            {
                num9 = (decimal)du_no000;
            }
            if (du_co000 != null && !(du_co000 is DBNull))
            {
                num10 = (decimal)du_co000;
            }
            if (du_no_nt000 != null && !(du_no_nt000 is DBNull))
            {
                num12 = (decimal)du_no_nt000;
            }
            if (du_co_nt000 != null && !(du_co_nt000 is DBNull))
            {
                num11 = (decimal)du_co_nt000;
            }

            // The label names the debit side when the debit is positive, else the credit side when
            // the credit is positive, else a neutral label for a zero balance.
            string name = (num > new decimal(0)) ? "Số dư nợ đầu kỳ:" : ((num2 > 0M) ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:");
            string name2 = (num9 > 0M) ? "Số dư nợ cuối kỳ:" : ((num10 > 0M) ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:");
            if (M_LAN != "V")
            {
                name = (num > 0M) ? "Opening debit balance:" : ((num2 > 0M) ? "Opening credit balance:" : "Opening balance:");
                name2 = (num9 > 0M) ? "Closing debit balance:" : ((num10 > 0M) ? "Closing credit balance:" : "Closing balance:");
            }
            // The summaries are fixed at the bottom of the drill-down grid, below the entries.
            formBrowser.DataGrid.FieldSettings.SummaryDisplayArea = new SummaryDisplayAreas?(SummaryDisplayAreas.BottomFixed);

            // Each summary shows a precomputed value under a column: labels under dien_giai, debit
            // amounts under ps_no and credit amounts under ps_co. The three groups are the opening
            // balance, the movements and the closing balance.
            formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = name
                },
                Key = "tcSddk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });

            formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = num.ToString(sIp_tien)
                },
                Key = "tcNo_dk",
                StringFormat = "{0}",
                SourceFieldName = "ps_no"
            });
            formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = num2.ToString(sIp_tien)
                },
                Key = "tcCo_dk",
                StringFormat = "{0}",
                SourceFieldName = "ps_co"
            });
            formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = (M_LAN == "V") ? "Tổng phát sinh trong kỳ:" : "Total in period"
                },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });
            formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = num5.ToString(sIp_tien)
                },
                Key = "tcPs_no",
                StringFormat = "{0}",
                SourceFieldName = "ps_no"
            });
            formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = num6.ToString(sIp_tien)
                },
                Key = "tcPs_co",
                StringFormat = "{0}",
                SourceFieldName = "ps_co"
            });
            formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = name2
                },
                Key = "tcSdck",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });
            formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = num9.ToString(sIp_tien)
                },
                Key = "tcNo_ck",
                StringFormat = "{0}",
                SourceFieldName = "ps_no"
            });
            formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = num10.ToString(sIp_tien)
                },
                Key = "tcCo_ck",
                StringFormat = "{0}",
                SourceFieldName = "ps_co"
            });
            // The foreign-currency summaries under the *_nt columns are added only when mau_bc in
            // the filter row is not 1.
            if ((int)dtFilter.Rows[0]["mau_bc"] != 1)
            {
                formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator
                    {
                        Value = num4.ToString(sIp_tien_nt)
                    },
                    Key = "tcNo_dk_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_no_nt"
                });
                formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator
                    {
                        Value = num3.ToString(sIp_tien_nt)
                    },
                    Key = "tcCo_dk_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_co_nt"
                });
                formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator
                    {
                        Value = num7.ToString(sIp_tien_nt)
                    },
                    Key = "tcPs_no_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_no_nt"
                });
                formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator
                    {
                        Value = num8.ToString(sIp_tien_nt)
                    },
                    Key = "tcPs_co_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_co_nt"
                });
                formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator
                    {
                        Value = num12.ToString(sIp_tien_nt)
                    },
                    Key = "tcNo_ck_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_no_nt"
                });
                formBrowser.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new ValueSummaryCalculator
                    {
                        Value = num11.ToString(sIp_tien_nt)
                    },
                    Key = "tcCo_ck_nt",
                    StringFormat = "{0}",
                    SourceFieldName = "ps_co_nt"
                });
            }

            formBrowser.frmBrw.LanguageID = "GltcbdvDetail";
            formBrowser.ShowDialog();
        }

        /// <summary>
        /// Builds a table whose columns are the public instance properties of T, in reflection
        /// order. Nullable property types are unwrapped through GetCoreType so that DataColumn
        /// accepts them. Each item becomes one row of property values.
        /// </summary>
        private DataTable ToDataTable<T>(List<T> items)
        {
            DataTable dataTable = new DataTable(typeof(T).Name);
            // Get all the properties  
            PropertyInfo[] Props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo prop in Props)
            {
                //Setting column names as Property names  
                Type propType = GetCoreType(prop.PropertyType);
                dataTable.Columns.Add(prop.Name, propType);
            }
            foreach (T item in items)
            {
                var values = new object[Props.Length];
                for (int i = 0; i < Props.Length; i++)
                {
                    //insert property values to datatable rows  
                    values[i] = Props[i].GetValue(item, null);
                }
                dataTable.Rows.Add(values);
            }
            return dataTable;
        }

        /// <summary>
        /// True for reference types and for Nullable&lt;T&gt;, the types that can hold null.
        /// </summary>
        public static bool IsNullable(Type t)
        {
            return !t.IsValueType || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        /// <summary>
        /// Returns T for Nullable&lt;T&gt;, and returns reference types, plain value types and null
        /// unchanged.
        /// </summary>
        public static Type GetCoreType(Type t)
        {
            if (t != null && IsNullable(t))
            {
                if (!t.IsValueType)
                {
                    return t;
                }
                return Nullable.GetUnderlyingType(t);
            }
            else
                return t;
        }
        /// <summary>
        /// Builds the print data set: table 0 is a copy of dtInfo, and table 1 holds copies of the
        /// rows of dtGltcbdv with in_ck = 1, named tbDetail. It then shows the print window
        /// modally.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            PrintWindow gltcbdvF7 = new PrintWindow();
            string Filter = dtGltcbdv.DefaultView.RowFilter;

            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());

            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse as BasicGridView, ref dsGltcbdv, "Table");

            // Select works on the table, not the view, so the bIsShowAll RowFilter has no effect
            // on what gets printed.
            DataRow[] printRows = dtGltcbdv.Select("in_ck = 1");
            // CopyToDataTable throws on an empty array, so an empty clone with the same columns
            // stands in when no row has in_ck = 1.
            ds.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dtGltcbdv.Clone());
            ds.Tables[1].TableName = "tbDetail";
            gltcbdvF7.dsPrint = ds;

            gltcbdvF7.ShowDialog();
        }
        #endregion - B_Browse Events -

        #region - Report Header caption -
        /// <summary>
        /// Each caption property returns the Vietnamese text when M_LAN is "V" and the English text
        /// for any other value.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Ngoại tệ";
                else
                    return "Fc";
            }
        }

        /// <summary>
        /// Includes M_ma_nt0, so the caption reflects the M_MA_NT0 option once Show has read it.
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

        public static string Bu_truct0
        {
            get
            {
                if (M_LAN == "V")
                    return "Tính theo từng mã khách (có thể dư 2 vế)";
                else
                    return "According to each customer code (can balance two sides)";
            }
        }
        public static string Bu_truct1
        {
            get
            {
                if (M_LAN == "V")
                    return "Tính theo cả tài khoản (dư 1 vế)";
                else
                    return "According to the account (balance 1 sides)";
            }
        }
        public static string Bu_tru0
        {
            get
            {
                if (M_LAN == "V")
                    return "Cộng và bù trừ theo mã khách của các tk cấp dưới";
                else
                    return "Public and clearing customer account code of subordinates";
            }
        }
        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V")
                    return "Cộng theo tk cấp dưới (không bù trừ theo mã khách)";
                else
                    return "Account aggregation subodinates (not clearing upon client code)";
            }
        }
        public static string Bu_tru2
        {
            get
            {
                if (M_LAN == "V")
                    return "Bù trừ theo tk cấp dưới (dư 1 vế)";
                else
                    return "Offset by account lower level (balance 1 sides)";
            }
        }
        #endregion -Report Header caption-

        /// <summary>
        /// Subtracts the second value from the first, treating null or DBNull as 0: Cal(100,
        /// DBNull) gives 100. Any other value must be a boxed decimal, or the unboxing throws.
        /// </summary>
        public static decimal Cal(object value1, object value2)
        {
            decimal type1 = 0;
            decimal type2 = 0;

            if (!(value1 is System.DBNull) && value1 != null)
                type1 = (decimal)value1;
            if (!(value2 is System.DBNull) && value2 != null)
                type2 = (decimal)value2;

            return type1 - type2;
        }
    }
}
