/*
 * Runs a balance-sheet style report screen. Show reads system options and asks for a date, a
 * period kind, a unit code and a template in a filter dialog. It computes the period start with
 * GetBeginPeriod and runs the stored procedure named in the command row. It then checks that the
 * total-assets and total-capital rows agree and shows the first result table in a FormBrowse grid.
 * Grid keys act on the static state that Show stores: F4 opens the XML export dialog, F5 drills
 * into an account's vouchers with opening, period and closing totals, F7 prints, and Ctrl+R reruns
 * the saved query. The key handlers therefore depend on Show having reached the browse step first.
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
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using GltcbF10 = Gltcb.GltcbF10;

namespace Gltcb133
{
    /// <summary>
    /// Report startup class; its query, result set, filter row and field lists sit in static fields
    /// shared by Show and the grid handlers.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Whether the grid view shows every row (true) or only rows with in_ck = 1. Only
        /// ShowOption changes it, and it compares the dialog's choice against this value so that an
        /// unchanged choice does nothing.
        /// </summary>
        bool bIsShowAll = false;
        /// <summary>
        /// Result set of the report query. Table 0 feeds the grid, table 1 supplies the date F5
        /// uses for opening balances, and the Filter table is appended after the query. Ctrl+R
        /// replaces the whole set.
        /// </summary>
        public static DataSet dsGltcb;
        /// <summary>
        /// Command row read by Show. Its store_proc, Vbrowse/Ebrowse, Bar and Bar2 columns drive
        /// the query, the grid field lists and the window titles.
        /// </summary>
        public static DataRow drCommandInfo;
        LorlaNor.SM.FormBrowse.FormBrowse oBrowse;

        /// <summary>
        /// Print-header table. Its single row (date, print kind, period kind, page number) is added
        /// only after the query succeeds, and F7 copies it as table 0 of the print set.
        /// </summary>
        static DataTable dtInfo;
        /// <summary>
        /// Table 0 of dsGltcb, reassigned on Ctrl+R; its DefaultView is what the grid shows and
        /// what ShowOption filters.
        /// </summary>
        public static DataTable dtGltcb;
        /// <summary>
        /// One-row table bound to the filter dialog. Show recreates and seeds it before the dialog
        /// edits it, and chon_mau and mau_bc are read back from row 0 afterwards.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");

        /// <summary>
        /// Report query built once in Show and kept so that Ctrl+R can rerun it with the same
        /// parameter values.
        /// </summary>
        static SqlCommand cmdQuery;
        public static string M_ma_nt0 = "VND";
        public static string M_VERSION_HTKK = "";
        private static string _ma_dvcs = "";
        /// <summary>
        /// Pieces of the '|'-separated browse setting. Index 0 is the main grid field list, 1 the
        /// F5 detail field list and 2 the template fields. After the query the array is rebuilt
        /// from the Browse1 or Browse2 column.
        /// </summary>
        private static string[] sFieldArrays;

        public static DateTime Ngay_ct;
        public static DateTime dNgay_ct1;

        public static String TemplateFields = "";
        public static String K_XML = "";
        public static String M_TT_QD = "";
        public static String NH_BC = "";

        /// <summary>
        /// Number format strings read from options in Show. sIp_tien and sIp_tien_nt format the F5
        /// summary amounts in local and foreign currency.
        /// </summary>
        static string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;
        /// <summary>
        /// Value of the filter dialog's cbmau_bc combo. 0 selects the Browse1 field lists and any
        /// other value selects Browse2. The value 1 also lets cells 5 and 6 be edited on rows with
        /// ngoai_bang = 2.
        /// </summary>
        static int mau_bc_nt;

        public static DateTime M_ngay_ct0;
        public static string Mau_bc = "";

        /// <summary>
        /// Default ma_so prefixes of the total-assets and total-capital rows used by the balance
        /// check. Show replaces them only when M_TT_QD holds a ':' followed by two '/'-separated
        /// parts.
        /// </summary>
        string sTong_ts = "270", sTong_nv = "440";
        public static string M_MAU_TT_QD = "";

        /// <summary>
        /// Entry point: sets the namespace and opens the report for the menu id supplied by
        /// StartupBase.
        /// </summary>
        public override void Run()
        {
            Namespace = "Gltcb133";
            Show(Menu_Id);
        }

        /// <summary>
        /// Builds the filter and print tables, shows the filter dialog and, if the dialog is
        /// accepted and the query returns tables, opens the browse grid modally. On a cancel or an
        /// empty result it returns inside the ZalnoVel process and shuts the application down in
        /// any other process.
        /// </summary>
        private void Show(String id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            M_ma_nt0 = (String)SysObj.GetOption("M_MA_NT0");
            M_MAU_TT_QD = SysObj.GetOption("M_MAU_TT_QD").ToString();
            M_VERSION_HTKK = (String)SysObj.GetOption("M_VER_HTKK_NEW");
            string sTen_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string sTen_ktt = SysObj.GetOption("M_TEN_KTT").ToString();

            // Without a command row there is no procedure name, title or field list to use, so
            // nothing is shown.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                return;
            }

            // An exception on any option here stops the remaining reads in this block and is
            // ignored, so the fields not yet read keep their previous values.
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
            catch (Exception)
            {
            }

            // print infor
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add("kieu_in");
            dtInfo.Columns.Add("kieu_ngay");
            dtInfo.Columns.Add("pagenum");

            Ngay_ct = DateTime.Now.Date;
            K_XML = SysObj.GetOption("K_XML").ToString();

            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string)) });

            // Seeds the single filter row with today's date, template 1 and chon_mau 'Gltcb133';
            // the dialog edits this row through DataContext.
            dtFilter.Rows.Add(Ngay_ct, 1, "Gltcb133");

            // This field list is read only to get TemplateFields at index 2. The grid's list is
            // chosen again after the query according to mau_bc_nt.
            if (M_LAN == "V")
                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            TemplateFields = sFieldArrays[2];


            //--------------------------------------------
            GltcbLoc filter = new GltcbLoc();
            filter.DisplayLanguage = M_LAN;
            filter.DataContext = dtFilter;

            filter.BindingSysObj = SysObj;

            filter.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString());
            SysFunc.LoadIcon(filter);

            if (M_LAN != "V")
                filter.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString());

            // A cancelled filter dialog just returns when running in the ZalnoVel process. In any
            // other process it shuts down the application.
            if (!filter.ShowDialog())
            {
                if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    return;
                else
                    Application.Current.Shutdown(0);
            }
            else
            {
                Ngay_ct = (DateTime)filter.M_NGAY_CT2;
                // Underscores are wrapped as [_] so that SQL LIKE matches them literally instead
                // of as a one-character wildcard. A '%' is appended later, so every unit code
                // starting with the entered text matches.
                _ma_dvcs = filter.txtMaDVCS.Text.Trim().Replace("_", "[_]");
                String sKyBcID = filter.txtKyBc.Text;


                // Stays DateTime.Now when the period kind is not one of '1' to '4'.
                dNgay_ct1 = DateTime.Now;

                // Maps the period kind to a window length: '1' is one month, '2' three, '3' six
                // and '4' twelve. GetBeginPeriod then returns the start of the window that holds
                // Ngay_ct.
                switch (sKyBcID)
                {
                    case "1":
                        dNgay_ct1 = GetBeginPeriod(1, Ngay_ct);
                        break;
                    case "2":
                        dNgay_ct1 = GetBeginPeriod(3, Ngay_ct);
                        break;
                    case "3":
                        dNgay_ct1 = GetBeginPeriod(6, Ngay_ct);
                        break;
                    case "4":
                        dNgay_ct1 = GetBeginPeriod(12, Ngay_ct);
                        break;
                    default:
                        break;
                }

                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = dNgay_ct1;
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct;
                cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = dtFilter.Rows[0]["chon_mau"].ToString().Trim();
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";

                Mau_bc = dtFilter.Rows[0]["chon_mau"].ToString().Trim();

                // The advanced filter is added only when it is non-empty and contains no '1=1';
                // otherwise the @Advance parameter is not sent at all.
                if (filter.AdvanceFilter != null && filter.AdvanceFilter.Length > 0)
                {
                    if (filter.AdvanceFilter.IndexOf("1=1") == -1)
                        cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = filter.AdvanceFilter;
                }
                // CommandTimeout is measured in seconds.
                cmdQuery.CommandTimeout = 6000000;
                dsGltcb = SysObj.ExcuteReader(cmdQuery);

                if (null == dsGltcb || dsGltcb.Tables.Count == 0)
                {
                    if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        return;
                    else
                        Application.Current.Shutdown(0);
                }
                else
                {
                    dtGltcb = dsGltcb.Tables[0];
                    // The filter table joins the result set so that it travels with dsGltcb.
                    // Ctrl+R later moves it into the new set.
                    dsGltcb.Tables.Add(dtFilter);
                    // Sets kieu_in to 1, kieu_ngay to the period kind text and pagenum to "0".
                    dtInfo.Rows.Add(Ngay_ct, 1, filter.txtKyBc.Text, "0");

                    // int.Parse throws if the combo's value is null or not an integer.
                    mau_bc_nt = int.Parse(((Infragistics.Windows.Editors.ValueEditor)filter.cbmau_bc).Value.ToString());

                    #region [ Get TongTS va TongNV ]

                    //Get thông tin về dòng tổng tài sản, tổng nguồn vốn trong TT133/BTC
                    string[] arrListStr = M_TT_QD.Split(':');
                    // Example: an M_TT_QD of 'x:300/400' splits into 'x' and '300/400', giving the
                    // prefixes 300 and 400. With no ':' or no '/', the defaults 270 and 440 stay.
                    if (arrListStr.Length > 1)
                    {
                        String[] arrRow = arrListStr[1].Split('/');
                        if (arrRow.Length > 1)
                        {
                            sTong_ts = arrRow[0].Trim();
                            sTong_nv = arrRow[1].Trim();
                        }
                    }

                    #region Kiểm tra Tổng tài sản phải bằng tổng nguồn vốn
                    // Only the first row matching each prefix is compared. Both tien and tien0
                    // must match or a warning is shown, but the report still opens. The casts
                    // expect non-null decimal values.
                    DataRow[] drTS = dtGltcb.Select("ma_so LIKE '" + sTong_ts + "%'");
                    DataRow[] drNV = dtGltcb.Select("ma_so LIKE '" + sTong_nv + "%'");
                    if (drTS.Any() && drNV.Any())
                    {
                        decimal st1 = (decimal)drTS[0]["tien"];
                        decimal st2 = (decimal)drNV[0]["tien"];
                        decimal st3 = (decimal)drTS[0]["tien0"];
                        decimal st4 = (decimal)drNV[0]["tien0"];
                        if (st1 != st2 || st3 != st4)
                            ExMessageBox.Show(2270, SysObj, "Tổng tài sản không bằng tổng nguồn vốn!", "",
                             MessageBoxButton.OK,
                             MessageBoxImage.Asterisk);
                    }

                    #endregion

                    #endregion

                    dtGltcb.DefaultView.Sort = "stt";

                    // Language picks the V or E column, and mau_bc_nt picks Browse1 (0) or Browse2
                    // (any other value).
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

                    String sFields = sFieldArrays[0];

                    Debug.WriteLine(sFields, "Fields");
                    // Sorting by stt and then ma_so replaces the stt-only sort above before the
                    // grid binds to the view.
                    dtGltcb.DefaultView.Sort = "stt, ma_so";
                    // The browse shows the sorted view with the fields in sFields. The handlers
                    // wired next supply the F4, F5, F7 and Ctrl+R actions, typing-to-edit, cell
                    // editability and bold rows.
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtGltcb.DefaultView, sFields);
                    oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
                    oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(_browser_F5);
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(_browser_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                    oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
                    oBrowse.DataGrid.Loaded += DataGrid_Loaded;

                    //Add thêm toolbar
                    var tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                    // The XML button is added only if the toolbar holds an element named tbReport.
                    // Inserting at position 5 needs at least five items already there, and the
                    // button runs the same action as F4.
                    if (tb != null)
                    {
                        var tbreport = tb as ToolBar;
                        ToolBarButton xml = new ToolBarButton
                                                {
                                                    BorderBrush = Brushes.Transparent,
                                                    Name = "btnF4",
                                                    Text = "Xuất XML",
                                                    ToolTip = "F4",
                                                    ImagePath = @"Images\AddNew.png"
                                                };
                        xml.Click += new RoutedEventHandler(exportXml_Click);

                        tbreport.Items.Insert(5, xml);
                    }

                    SysFunc.LoadIcon(oBrowse.frmBrw);
                    oBrowse.frmBrw.DisplayLanguage = M_LAN;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
                    if (M_LAN != "V")
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());

                    // The grid starts with a record filter on in_ck = 1. This is separate from the
                    // DefaultView RowFilter that ShowOption changes.
                    RecordFilter filterV133 = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
                    filterV133.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition(Infragistics.Windows.Controls.ComparisonOperator.Equals, 1));
                    oBrowse.frmBrw.LanguageID = "Gltcb133Browse";
                    // Blocks here until the browse window closes.
                    oBrowse.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Returns the start of the nMonthForward-month window that contains Ngay_ct, stepping
        /// forward from the date NgayTC.GetStartDate returns. dbTo holds a window's first day and
        /// dbFrom its last day. Example with a 1 Jan start, 3 months and Ngay_ct 15 Aug: the
        /// windows are 1 Jan–31 Mar, 1 Apr–30 Jun and 1 Jul–30 Sep, so 1 Jul is returned. The loop
        /// only moves forward, so it needs a start date on or before Ngay_ct.
        /// </summary>
        public DateTime GetBeginPeriod(int nMonthForward, DateTime Ngay_ct)
        {
            DateTime dbTo = LorlaNor.NgayTC.GetStartDate(Ngay_ct);
            DateTime dbFrom = dbTo.AddMonths(nMonthForward).AddDays(-1);
            while (Ngay_ct.CompareTo(dbTo) < 0 || Ngay_ct.CompareTo(dbFrom) > 0)
            {
                dbTo = dbTo.AddMonths(nMonthForward);
                dbFrom = dbTo.AddMonths(nMonthForward).AddDays(-1);
            }

            return dbTo;
        }

        /// <summary>
        /// The toolbar button reuses the F4 handler, which ignores its arguments.
        /// </summary>
        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Opens the GltcbF4 dialog modally, titled from Bar or Bar2 according to the display
        /// language.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            var frmImport = new GltcbF4();
            if (M_LAN == "V")
                frmImport.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                frmImport.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            frmImport.ShowDialog();
        }

        private void StartUp_Click(object sender, RoutedEventArgs e)
        {
            ShowOption();
        }

        private void oBrowse_F11(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs once per grid. It hooks RecordsInViewChanged to bold the rows whose bold column is
        /// "1", then unhooks itself, because Loaded can fire again and would otherwise add the
        /// handler twice.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;

            grid.RecordsInViewChanged += (s, args) =>
                {
                    // Every top-level record is checked on each change. Records with no presenter
                    // are skipped, and FontWeight is set in both branches so that a row is not
                    // left bold once its bold value is no longer "1".
                    for (int i = 0; i < grid.Records.Count; i++)
                    {
                        DataRecord record = grid.Records[i] as DataRecord;
                        if (record != null)
                        {
                            RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);

                            if (recordPresenter != null)
                                if (record.RecordType == RecordType.DataRecord)
                                {
                                    // Get value for Bold column
                                    if (((DataRowView)record.DataItem)["bold"].ToString().Equals("1"))
                                    {
                                        // Set the FontWeight for something to Bold. 
                                        recordPresenter.FontWeight = FontWeights.Bold;
                                    }
                                    else
                                    {
                                        // Set the FontWeight for something back to default. 
                                        recordPresenter.FontWeight = FontWeights.Normal;
                                    }
                                }
                        }
                    }
                };

            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Reruns the saved query and swaps in the new tables. It keeps the row filter, the active
        /// row position and the tables added after the query. If the query returns null, the old
        /// data stays.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet temp = SysObj.ExcuteReader(cmdQuery);
            if (null == dsGltcb || null == temp) return;

            // Preserve row filter
            string currentFilter = dtGltcb.DefaultView.RowFilter;
            // Remembers current row
            DataRecord dr = oBrowse.ActiveRecord;
            int index = 0;
            if (null != dr)
                index = dr.Index;

            // Moves the tables beyond what the query returned (the Filter table from Show). i
            // never increments because RemoveAt shrinks the old collection: with 2 new tables and
            // 3 old ones, the table at index 2 moves and the loop ends. Removal comes first
            // because a DataTable can belong to only one DataSet.
            for (int i = temp.Tables.Count; i < dsGltcb.Tables.Count; )
            {
                DataTable dtFilter = dsGltcb.Tables[i];
                dsGltcb.Tables.RemoveAt(i);

                temp.Tables.Add(dtFilter);
            }

            dsGltcb = temp;
            dtGltcb = (DataTable)dsGltcb.Tables[0];           // Replaces DataTable
            dtGltcb.DefaultView.RowFilter = currentFilter;    // Restores row filter

            // Refresh the grid
            oBrowse.DataGrid.DataSource = dtGltcb.DefaultView;

            // Remembers current row
            if (index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];

            //Update trường số dư
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        #region -- Completed --

        #region --Vietnamese--

        /// <summary>
        /// Localized captions chosen by M_LAN on each read: "V" gives Vietnamese and any other
        /// value gives English.
        /// </summary>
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

        #endregion

        #endregion -- Completed --

        /// <summary>
        /// AllowEdit is a field setting that applies to every record of the field, so it is
        /// recomputed from the active row on each activation. With mau_bc_nt = 1, cells 5 and 6
        /// become editable only when ngoai_bang is not DBNull and equals 2. The cast expects a
        /// decimal.
        /// </summary>
        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;

            if (grid.ActiveRecord == null || grid.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            var datarecord = grid.ActiveRecord as DataRecord;

            var val = datarecord.Cells["ngoai_bang"].Value;

            if (mau_bc_nt == 1)
            {
                datarecord.Cells[5].Field.Settings.AllowEdit = !(val is DBNull) && (decimal)val == 2;
                datarecord.Cells[6].Field.Settings.AllowEdit = !(val is DBNull) && (decimal)val == 2;
            }
        }

        /// <summary>
        /// Runs when the grid creates a field layout, which is when the tien and tien0 fields the
        /// styles target exist.
        /// </summary>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;
            AddStyleNT(grid);
            AddStyleVND(grid);
        }

        #region Func

        #region Func_Set_GiaTri_Format_Cho_Col_Tong_mulit_View - Set giá trị format cho cột tổng.
        /// <summary>
        /// Set giá trị format cho cột từ Format trong BR
        /// </summary>
        /// Add style cho field
        private void AddStyleNT(XamDataGrid grid)
        {
            string mask = string.Format("{0}{1}{2}", "{", string.Format("double:-16.{0}",
                                    LorlaNor.SysFunc.GetFormatDecimal((String)SysObj.GetOption("M_IP_TIEN_NT"))), "}");
            string format = (String)SysObj.GetOption("M_IP_TIEN_NT") + ";#";

            Style numericEditorStyle = new Style(typeof(XamNumericEditor));
            Setter s = new Setter(XamMaskedEditor.MaskProperty, mask);
            numericEditorStyle.Setters.Add(s);

            Setter s1 = new Setter(ValueEditor.FormatProperty, format);
            numericEditorStyle.Setters.Add(s1);

            Setter s2 = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            numericEditorStyle.Setters.Add(s2);

            Setter s3 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            numericEditorStyle.Setters.Add(s3);

            Setter s4 = new Setter(ValueEditor.IsReadOnlyProperty, true);
            numericEditorStyle.Setters.Add(s4);

            DataTrigger datatrigger = new DataTrigger();
            datatrigger.Binding = new Binding("Record.Cells[ngoai_bang].Value")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1)
            };

            Setter s5 = new Setter();
            s5.Property = ValueEditor.IsReadOnlyProperty;
            s5.Value = false;
            datatrigger.Value = "2";
            datatrigger.Setters.Add(s5);
            numericEditorStyle.Triggers.Add(datatrigger);
        }

        /// <summary>
        /// Builds one XamNumericEditor style for the tien and tien0 columns. It takes its mask and
        /// format from the M_IP_TIEN option, uses the current culture and a blank prompt character,
        /// and is read-only unless the row's ngoai_bang cell is "2".
        /// </summary>
        private void AddStyleVND(XamDataGrid grid)
        {
            // The mask text is "{double:-16.N}", where N is the decimal count
            // SysFunc.GetFormatDecimal returns for the format option.
            string mask = string.Format("{0}{1}{2}", "{", string.Format("double:-16.{0}",
                                    LorlaNor.SysFunc.GetFormatDecimal((String)SysObj.GetOption("M_IP_TIEN"))), "}");
            string format = (String)SysObj.GetOption("M_IP_TIEN") + ";#";

            Style numericEditorStyle = new Style(typeof(XamNumericEditor));
            Setter s = new Setter(XamMaskedEditor.MaskProperty, mask);
            numericEditorStyle.Setters.Add(s);

            Setter s1 = new Setter(ValueEditor.FormatProperty, format);
            numericEditorStyle.Setters.Add(s1);

            Setter s2 = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            numericEditorStyle.Setters.Add(s2);

            Setter s3 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            numericEditorStyle.Setters.Add(s3);

            Setter s4 = new Setter(ValueEditor.IsReadOnlyProperty, true);
            numericEditorStyle.Setters.Add(s4);

            // The binding climbs to the enclosing CellValuePresenter to read the row's ngoai_bang
            // cell. When that value matches "2", IsReadOnly turns false.
            DataTrigger datatrigger = new DataTrigger();
            datatrigger.Binding = new Binding("Record.Cells[ngoai_bang].Value")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1)
            };

            Setter s5 = new Setter();
            s5.Property = ValueEditor.IsReadOnlyProperty;
            s5.Value = false;
            datatrigger.Value = "2";
            datatrigger.Setters.Add(s5);
            numericEditorStyle.Triggers.Add(datatrigger);

            // Both columns share one Style instance. FieldLayouts[0] must hold fields named tien
            // and tien0, or the indexer fails.
            grid.FieldLayouts[0].Fields["tien"].Settings.EditorStyle = numericEditorStyle;
            grid.FieldLayouts[0].Fields["tien0"].Settings.EditorStyle = numericEditorStyle;
        }


        #endregion

        #endregion

        /// <summary>
        /// Typing a letter or digit on a selected cell enters edit mode so that the keystroke edits
        /// the cell. Other keys, such as the arrows, keep their navigation role, and nothing
        /// happens without an active cell.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell == null)
                return;

            if ((e.Key >= Key.A && e.Key <= Key.Z) ||
                (e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                )
                CellValuePresenter.FromCell(oBrowse.DataGrid.ActiveCell).StartEditMode();
        }

        /// <summary>
        /// Shows the view dialog and switches the DefaultView filter between all rows and in_ck = 1
        /// rows. A cancel, or keeping the same choice, leaves the filter as it is.
        /// </summary>
        private void ShowOption()
        {
            GltcbF10 f10 = new GltcbF10();
            f10.IsShowAll = bIsShowAll;
            f10.DisplayLanguage = M_LAN;
            f10.BindingSysObj = SysObj;

            f10.Title = SysFunc.Cat_Dau("Kiểu xem");
            SysFunc.LoadIcon(f10);
            if (!f10.ShowDialog() || f10.IsShowAll == bIsShowAll) return;
            bIsShowAll = f10.IsShowAll;
            if (bIsShowAll)
                dtGltcb.DefaultView.RowFilter = "";

            else
                dtGltcb.DefaultView.RowFilter = "in_ck = 1";
        }

        #region -- Ket --

        /// <summary>
        /// Drills into the active row's account. It loads the account's vouchers from the date in
        /// dsGltcb table 1 to the report date, then adds summary values for the opening balance,
        /// the period totals and the closing balance, and shows them in a modal detail browse. It
        /// returns when no row is active or the account is blank.
        /// </summary>
        void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;

            var cell = oBrowse.ActiveRecord.Cells;
            String tk = cell["tk"].Value.ToString().Trim();
            // Read before the blank-account check, so this cast runs for every active row; table 1
            // must hold a date in its first cell.
            var dateEndDuKyTruoc = (DateTime)dsGltcb.Tables[1].Rows[0][0];
            if (tk.Length == 0) return;

            SqlCommand cmd = new SqlCommand();

            // Matches ct00 rows by account prefix and unit-code prefix and orders them by date,
            // then stt_ct_nkc, then so_ct. The LEFT JOIN keeps vouchers that have no customer.
            cmd.CommandText = "SELECT ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2  " +
                              "FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct " +
                              "LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh " +
                              "WHERE ngay_ct BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND ct00.tk LIKE @Tk + '%' AND ct00.ma_dvcs LIKE @Ma_dvcs + '%' " +
                              "ORDER BY ngay_ct, stt_ct_nkc, ct00.so_ct;";
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.DateTime).Value = dateEndDuKyTruoc.Date;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.DateTime).Value = Ngay_ct.Date;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
            // _ma_dvcs already has its underscores escaped as [_]; the query text itself appends
            // the '%'.
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs;
            Debug.WriteLine(cmd.CommandText);
            var db = SysObj.ExcuteReader(cmd);
            // Index 1 of the browse setting is the detail field list.
            string sFieldsDetail = sFieldArrays[1];
            LorlaNor.SM.FormBrowse.FormBrowse detailFBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, db.Tables[0].DefaultView, sFieldsDetail);

            detailFBrowse.frmBrw.ShowInTaskbar = false;
            SysFunc.LoadIcon(detailFBrowse.frmBrw);
            detailFBrowse.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết " + tk);
            if (M_LAN != "V")
                detailFBrowse.frmBrw.Title = SysFunc.Cat_Dau("Detail of " + tk);

            string khong_am = cell["khong_am"].Value.ToString().Trim();
            string ts_nv = cell["ts_nv"].Value.ToString().Trim();

            // SDTK
            #region [ SDTK ]
            var dorsarel_no = cell["dorsarel_no"].Value.ToString().Trim();
            if (dorsarel_no == "1")
            {
                // Accounts flagged dorsarel_no "1" take their balances from GetSDKH_cdkt with @istk_cn
                // 0, so they can be grouped by ma_kh below. All other accounts use Getsdtk and are
                // grouped by account only.
                cmd = new SqlCommand("dbo.GetSDKH_cdkt");
                cmd.Parameters.Add("@istk_cn", SqlDbType.Int).Value = 0;
            }
            else
                cmd = new SqlCommand("dbo.Getsdtk");
            cmd.CommandType = CommandType.StoredProcedure;
            // @Type 0 with the date from table 1 gives the opening balances. The second call below
            // uses @Type 1 with Ngay_ct to give the closing balances.
            cmd.Parameters.Add("@Type", SqlDbType.Int).Value = 0;
            cmd.Parameters.Add("@Ngay_ct", SqlDbType.DateTime).Value = dateEndDuKyTruoc;
            // The account and unit code go inside SQL string literals, so single quotes are
            // doubled.
            cmd.Parameters.Add("@Advance", SqlDbType.VarChar).Value = string.Format(@"tk LIKE '{0}%' AND ma_dvcs LIKE '{1}%'", tk.Replace("'", "''"), _ma_dvcs.Replace("'", "''"));
            DataSet dsSdtk = SysObj.ExcuteReader(cmd);
            Debug.WriteLine(cmd.CommandText);
            object allPsNoEan, allPsCoEan, allPsNoEanNt, allPsCoEanNt;
            // No table, or no rows, means zero opening balances on both sides.
            if (null == dsSdtk || dsSdtk.Tables.Count == 0 || dsSdtk.Tables[0].Rows.Count == 0)
            {
                allPsCoEanNt = allPsNoEanNt = allPsCoEan = allPsNoEan = 0m;
            }
            else
            {
                // lay ket qua BL
                var mydata = dsSdtk.Tables[0].AsEnumerable();
                // First pass nets debit minus credit for each account, and also for each customer
                // when dorsarel_no is "1". Here du_co00 receives the same net as du_no00; the loop
                // below overwrites it.
                var group =
                    mydata.GroupBy(ck => new { key1 = dorsarel_no == "1" ? ck["ma_kh"] : "", key2 = ck["tk"] })
                        .Select(
                            g =>
                            new
                            {
                                ma_kh = g.Key.key1,
                                tk = g.Key.key2,
                                du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                                du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00")))
                            });

                // ToDataTable turns the anonymous rows into a table with the columns ma_kh, tk,
                // du_no00, du_co00, du_no_nt00 and du_co_nt00, so the next loop can move each net
                // onto one side.
                DataTable dt = ToDataTable(group.ToList());
                foreach (DataRow ck in dt.Rows)
                {
                    // Example: a net of -500 becomes du_no00 0 and du_co00 500, while a net of 300
                    // keeps du_no00 at 300 and sets du_co00 to 0.
                    decimal val = Convert.ToDecimal(ck["du_no00"]);
                    if (val < 0)
                    {
                        ck["du_co00"] = -val;
                        ck["du_no00"] = 0;
                    }
                    else
                    {
                        ck["du_co00"] = 0;
                    }

                    decimal val2 = Convert.ToDecimal(ck["du_no_nt00"]);
                    if (val < 0)
                    {
                        ck["du_co_nt00"] = -val2;
                        ck["du_no_nt00"] = 0;
                    }
                    else
                    {
                        ck["du_co_nt00"] = 0;
                    }
                }


                var mydata1 = dt.AsEnumerable();
                // Second pass groups by customer and account, or by account alone when dorsarel_no is
                // not "1". Debit is summed as debit minus credit and credit as credit minus debit,
                // so each sum keeps its own side positive.
                group = mydata1.GroupBy(ck => new { key1 = dorsarel_no == "1" ? ck["ma_kh"] : ck["tk"], key2 = ck["tk"] })
                    .Select(
                        g =>
                        new
                        {
                            ma_kh = g.Key.key1,
                            tk = g.Key.key2,
                            du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                            du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_co00"), x.Field<decimal>("du_no00"))),
                            du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                            du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_co_nt00"), x.Field<decimal>("du_no_nt00")))
                        });

                // Only positive group sums count. Example with dorsarel_no "1": customer A nets to
                // a debit of 300 and B to a credit of 200. Per customer the du_no00 sums are 300
                // and -200 and the du_co00 sums are -300 and 200, so the opening debit is 300 and
                // the credit 200. Grouped by account, only one side can be non-zero.
                allPsNoEan = group.Sum(x => x.du_no00 < 0 ? 0 : x.du_no00);
                allPsCoEan = group.Sum(x => x.du_co00 < 0 ? 0 : x.du_co00);
                allPsNoEanNt = group.Sum(x => x.du_no_nt00 < 0 ? 0 : x.du_no_nt00);
                allPsCoEanNt = group.Sum(x => x.du_co_nt00 < 0 ? 0 : x.du_co_nt00);
            }

            decimal tcPsNo = 0, tcPsCo = 0;
            decimal tcNo_dk = 0, tcCo_dk = 0;
            decimal tcNo_ck = 0, tcCo_ck = 0;
            decimal tcNo_dk_nt = 0, tcCo_dk_nt = 0;
            decimal tcPs_no_nt = 0, tcPs_co_nt = 0;
            decimal tcNo_ck_nt = 0, tcCo_ck_nt = 0;

            // Both branches above store boxed decimals, so these checks only guard against null
            // and DBNull before the cast.
            if (allPsNoEan != null && !(allPsNoEan is DBNull)) tcNo_dk = (decimal)allPsNoEan;
            if (allPsCoEan != null && !(allPsCoEan is DBNull)) tcCo_dk = (decimal)allPsCoEan;
            if (allPsNoEanNt != null && !(allPsNoEanNt is DBNull)) tcNo_dk_nt = (decimal)allPsNoEanNt;
            if (allPsCoEanNt != null && !(allPsCoEanNt is DBNull)) tcCo_dk_nt = (decimal)allPsCoEanNt;

            // Period debit and credit are summed from the loaded voucher rows. Compute returns
            // DBNull when no row matches, which leaves the total at 0.
            var allPsNo = db.Tables[0].Compute("Sum(ps_no)", String.Format("tk LIKE '{0}%'", tk));
            var allPsCo = db.Tables[0].Compute("Sum(ps_co)", String.Format("tk LIKE '{0}%'", tk));
            var allPsNoNt = db.Tables[0].Compute("Sum(ps_no_nt)", String.Format("tk LIKE '{0}%'", tk));
            var allPsCoNt = db.Tables[0].Compute("Sum(ps_co_nt)", String.Format("tk LIKE '{0}%'", tk));
            if (allPsNo != null && !(allPsNo is DBNull)) tcPsNo = (decimal)allPsNo;
            if (allPsCo != null && !(allPsCo is DBNull)) tcPsCo = (decimal)allPsCo;
            if (allPsNoNt != null && !(allPsNoNt is DBNull)) tcPs_no_nt = (decimal)allPsNoNt;
            if (allPsCoNt != null && !(allPsCoNt is DBNull)) tcPs_co_nt = (decimal)allPsCoNt;

            // Tk dorsarel no BC thì CN tính theo từng khách hàng
            // Tức nhóm theo ma_kh và tk để tính tổng, sao đó lại nhóm theo tk cho lần cuối
            if (dorsarel_no == "1")
            {
                cmd = new SqlCommand("dbo.GetSDKH_cdkt");
                cmd.Parameters.Add("@istk_cn", SqlDbType.Int).Value = 0;
            }
            else
                cmd = new SqlCommand("dbo.Getsdtk");

            cmd.CommandType = CommandType.StoredProcedure;
            // Same grouping as the opening pass, now for closing balances at Ngay_ct.
            cmd.Parameters.Add("@Type", SqlDbType.Int).Value = 1;
            cmd.Parameters.Add("@Ngay_ct", SqlDbType.DateTime).Value = Ngay_ct;
            cmd.Parameters.Add("@Advance", SqlDbType.VarChar).Value = string.Format(@"tk LIKE '{0}%' AND ma_dvcs LIKE '{1}%'", tk.Replace("'", "''"), _ma_dvcs.Replace("'", "''"));

            dsSdtk = SysObj.ExcuteReader(cmd);
            Debug.WriteLine(cmd.CommandText);
            if (null == dsSdtk || dsSdtk.Tables.Count == 0 || dsSdtk.Tables[0].Rows.Count == 0)
            {
                // Reset to zero so that the closing totals do not reuse the opening values when
                // this call returns nothing.
                allPsCoEanNt = allPsNoEanNt = allPsCoEan = allPsNoEan = 0m;
            }
            else
            {
                // lay ket qua BL
                var mydata = dsSdtk.Tables[0].AsEnumerable();
                var group =
                    mydata.GroupBy(ck => new { key1 = dorsarel_no == "1" ? ck["ma_kh"] : "", key2 = ck["tk"] })
                        .Select(
                            g =>
                            new
                            {
                                ma_kh = g.Key.key1,
                                tk = g.Key.key2,
                                du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                                du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00")))
                            });

                DataTable dt = ToDataTable(group.ToList());
                foreach (DataRow ck in dt.Rows)
                {
                    decimal val = Convert.ToDecimal(ck["du_no00"]);
                    if (val < 0)
                    {
                        ck["du_co00"] = -val;
                        ck["du_no00"] = 0;
                    }
                    else
                    {
                        ck["du_co00"] = 0;
                    }

                    decimal val2 = Convert.ToDecimal(ck["du_no_nt00"]);
                    if (val < 0)
                    {
                        ck["du_co_nt00"] = -val2;
                        ck["du_no_nt00"] = 0;
                    }
                    else
                    {
                        ck["du_co_nt00"] = 0;
                    }
                }


                var mydata1 = dt.AsEnumerable();
                group = mydata1.GroupBy(ck => new { key1 = dorsarel_no == "1" ? ck["ma_kh"] : ck["tk"], key2 = ck["tk"] })
                    .Select(
                        g =>
                        new
                        {
                            ma_kh = g.Key.key1,
                            tk = g.Key.key2,
                            du_no00 = g.Sum(x => Cal(x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                            du_co00 = g.Sum(x => Cal(x.Field<decimal>("du_co00"), x.Field<decimal>("du_no00"))),
                            du_no_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                            du_co_nt00 = g.Sum(x => Cal(x.Field<decimal>("du_co_nt00"), x.Field<decimal>("du_no_nt00")))
                        });

                allPsNoEan = group.Sum(x => x.du_no00 < 0 ? 0 : x.du_no00);
                allPsCoEan = group.Sum(x => x.du_co00 < 0 ? 0 : x.du_co00);
                allPsNoEanNt = group.Sum(x => x.du_no_nt00 < 0 ? 0 : x.du_no_nt00);
                allPsCoEanNt = group.Sum(x => x.du_co_nt00 < 0 ? 0 : x.du_co_nt00);
            }

            if (allPsNoEanNt != null && !(allPsNoEanNt is DBNull)) tcNo_ck_nt = (decimal)allPsNoEanNt;
            if (allPsCoEanNt != null && !(allPsCoEanNt is DBNull)) tcCo_ck_nt = (decimal)allPsCoEanNt;
            if (allPsNoEan != null && !(allPsNoEan is DBNull)) tcNo_ck = (decimal)allPsNoEan;
            if (allPsCoEan != null && !(allPsCoEan is DBNull)) tcCo_ck = (decimal)allPsCoEan;
            #endregion

            // The label names the non-zero side, checking debit first, and uses the side-less
            // wording when both are zero. Example: an opening debit of 0 and credit of 150 give
            // the credit label.
            var fieldSddk = tcNo_dk > 0 ? "Số dư nợ đầu kỳ:" : (tcCo_dk > 0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:");
            var fieldSdck = tcNo_ck > 0 ? "Số dư nợ cuối kỳ:" : (tcCo_ck > 0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:");

            if (M_LAN != "V")
            {
                fieldSddk = tcNo_dk > 0 ? "Opening debit balance:" : (tcCo_dk > 0 ? "Opening credit balance:" : "Opening balance:");
                fieldSdck = tcNo_ck > 0 ? "Closing debit balance:" : (tcCo_ck > 0 ? "Closing credit balance:" : "Closing balance:");
            }

            // Summaries are pinned at the bottom. dien_giai, ps_no and ps_co each receive three
            // values, for the opening, period and closing lines.
            detailFBrowse.DataGrid.FieldSettings.SummaryDisplayArea = SummaryDisplayAreas.BottomFixed;
            // Total data for each column
            detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Calculator = new JalroTra.ValueSummaryCalculator()
                {
                    Value = fieldSddk
                },
                Key = "tcSddk",
                // Format for the calculated summary
                StringFormat = @"{0}",
                SourceFieldName = @"dien_giai"
            });

            // The amount is formatted here with sIp_tien and handed to the calculator as text
            // instead of being summed from the column.
            detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Calculator = new JalroTra.ValueSummaryCalculator()
                {
                    Value = tcNo_dk.ToString(sIp_tien)
                },
                Key = "tcNo_dk",
                // Format for the calculated summary
                StringFormat = @"{0}",
                SourceFieldName = @"ps_no"
            });

            detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Calculator = new JalroTra.ValueSummaryCalculator()
                {
                    Value = tcCo_dk.ToString(sIp_tien)
                },
                Key = "tcCo_dk",
                // Format for the calculated summary
                StringFormat = @"{0}",
                SourceFieldName = @"ps_co"
            });

            detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Calculator = new JalroTra.ValueSummaryCalculator()
                {
                    Value = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:"
                },
                Key = "tcPstk",
                // Format for the calculated summary
                StringFormat = @"{0}",
                SourceFieldName = @"dien_giai"
            });

            detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Calculator = new JalroTra.ValueSummaryCalculator()
                {
                    Value = tcPsNo.ToString(sIp_tien)
                },
                Key = "tcPs_no",
                // Format for the calculated summary
                StringFormat = @"{0}",
                SourceFieldName = @"ps_no"
            });

            detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Calculator = new JalroTra.ValueSummaryCalculator()
                {
                    Value = tcPsCo.ToString(sIp_tien)
                },
                Key = "tcPs_co",
                // Format for the calculated summary
                StringFormat = @"{0}",
                SourceFieldName = @"ps_co"
            });

            detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Calculator = new JalroTra.ValueSummaryCalculator()
                {
                    Value = fieldSdck
                },
                Key = "tcSdck",
                // Format for the calculated summary
                StringFormat = @"{0}",
                SourceFieldName = @"dien_giai"
            });

            detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Calculator = new JalroTra.ValueSummaryCalculator()
                {
                    Value = tcNo_ck.ToString(sIp_tien)
                },
                Key = "tcNo_ck",
                // Format for the calculated summary
                StringFormat = @"{0}",
                SourceFieldName = @"ps_no"
            });

            detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Calculator = new JalroTra.ValueSummaryCalculator()
                {
                    Value = tcCo_ck.ToString(sIp_tien)
                },
                Key = "tcCo_ck",
                // Format for the calculated summary
                StringFormat = @"{0}",
                SourceFieldName = @"ps_co"
            });

            // The foreign-currency values are added only when the filter row's mau_bc is 1. They
            // use the sIp_tien_nt format and the _nt columns.
            if ((int)dtFilter.Rows[0]["mau_bc"] == 1)
            {

                detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator()
                    {
                        Value = tcNo_dk_nt.ToString(sIp_tien_nt)
                    },
                    Key = "tcNo_dk_nt",
                    // Format for the calculated summary
                    StringFormat = @"{0}",
                    SourceFieldName = @"ps_no_nt"
                });

                detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator()
                    {
                        Value = tcCo_dk_nt.ToString(sIp_tien_nt)
                    },
                    Key = "tcCo_dk_nt",
                    // Format for the calculated summary
                    StringFormat = @"{0}",
                    SourceFieldName = @"ps_co_nt"
                });

                detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator()
                    {
                        Value = tcPs_no_nt.ToString(sIp_tien_nt)
                    },
                    Key = "tcPs_no_nt",
                    // Format for the calculated summary
                    StringFormat = @"{0}",
                    SourceFieldName = @"ps_no_nt"
                });

                detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator()
                    {
                        Value = tcPs_co_nt.ToString(sIp_tien_nt)
                    },
                    Key = "tcPs_co_nt",
                    // Format for the calculated summary
                    StringFormat = @"{0}",
                    SourceFieldName = @"ps_co_nt"
                });

                detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator()
                    {
                        Value = tcNo_ck_nt.ToString(sIp_tien_nt)
                    },
                    Key = "tcNo_ck_nt",
                    // Format for the calculated summary
                    StringFormat = @"{0}",
                    SourceFieldName = @"ps_no_nt"
                });

                detailFBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    Calculator = new JalroTra.ValueSummaryCalculator()
                    {
                        Value = tcCo_ck_nt.ToString(sIp_tien_nt)
                    },
                    Key = "tcCo_ck_nt",
                    // Format for the calculated summary
                    StringFormat = @"{0}",
                    SourceFieldName = @"ps_co_nt"
                });
            }


            detailFBrowse.frmBrw.LanguageID = "Gltcb133Detail";
            detailFBrowse.ShowDialog();
        }

        /// <summary>
        /// Builds a DataTable named after T with one column per public instance property, typed
        /// through GetCoreType, and adds one row per item with its values in property order. F5
        /// uses it for the anonymous balance groups.
        /// </summary>
        private DataTable ToDataTable<T>(List<T> items)
        {
            var tb = new DataTable(typeof(T).Name);

            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in props)
            {
                tb.Columns.Add(prop.Name, GetCoreType(prop.PropertyType));
            }

            foreach (var item in items)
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
        /// True for reference types and Nullable&lt;T&gt;; false for plain value types such as
        /// decimal.
        /// </summary>
        public static bool IsNullable(Type t)
        {
            return !t.IsValueType || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        /// <summary>
        /// Returns the underlying type of a Nullable&lt;T&gt; (int? gives int) and any other type
        /// unchanged, because a DataColumn cannot take Nullable&lt;T&gt; as its data type.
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
            return t;
        }

        /// <summary>
        /// Prints the report through GltcbIn. The data set it receives has a copy of the
        /// print-header table as table 0 and the rows to print as table 1, named "Table".
        /// </summary>
        void _browser_F7(object sender, EventArgs e)
        {
            var frmInNow = new GltcbIn();
            if (M_LAN != "V")
                frmInNow.Title = "Report form list";

            // Preserve row filter
            string currentFilter = dtGltcb.DefaultView.RowFilter;

            DataSet temp = new DataSet();
            temp.Tables.Add(dtInfo.Copy());

            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltcb, "Table");
            dtGltcb.DefaultView.Sort = "stt,ma_so";
            // Printing always uses the rows with in_ck = 1, sorted by stt and ma_so, whatever the
            // view filter is. With none, an empty table of the same columns is printed.
            DataRow[] printRows = dtGltcb.DefaultView.ToTable().Select("in_ck = 1");
            // CopyToDataTable throws on an empty row array, so the empty case clones the schema
            // instead.
            temp.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dtGltcb.Clone());
            temp.Tables[1].TableName = "Table";
            frmInNow.DsPrint = temp;
            frmInNow.ShowDialog();
        }

        /// <summary>
        /// Caption for the foreign-currency option, chosen by display language.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                    return "Ngoại tệ";
                else return "Fc";
            }
        }

        /// <summary>
        /// Report-type caption that names the local currency from M_ma_nt0; with the default value
        /// it reads "Report form VND/Fc".
        /// </summary>
        public static string ReportTypeCaption
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                    return @"Mẫu " + StartUp.M_ma_nt0 + "/Ngoại tệ";
                else return "Report form " + StartUp.M_ma_nt0 + "/Fc";
            }
        }

        /// <summary>
        /// Returns value1 minus value2, treating null or DBNull as 0. For example, Cal(100, 30) is
        /// 70 and Cal(DBNull, 30) is -30. Non-null values must be boxed decimals, or the cast
        /// throws.
        /// </summary>
        public static decimal Cal(object value1, object value2)
        {
            Decimal ebit = 0, eredit = 0;

            if (!(value1 is System.DBNull) && value1 != null)
                ebit = (decimal)value1;
            if (!(value2 is System.DBNull) && value2 != null)
                eredit = (decimal)value2;

            return ebit - eredit;
        }

        #endregion -- Ket --
    }
}
