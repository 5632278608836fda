/*
 * Runs a general-ledger report by account and unit. A filter dialog collects a date range and a
 * unit list, and GenSql turns them into a stored-procedure command. The result feeds a main browse
 * grid: its first table holds the account rows and its second table holds the per-unit rows used
 * for the footer totals. Keys and a toolbar button on that grid open drill-down windows, which
 * query ct00 for the active row using the static dates, account and unit code left by earlier
 * steps. Ctrl+R re-runs the saved command, F7 builds a dataset for the print preview, and closing
 * the main grid ends the process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using JalroTra;
using SmReport;
using FormBrowse = LorlaNor.SM.FormBrowse.FormBrowse;
using static JalroTra.Sys;

namespace GeneralLedgerDetail
{
    /// <summary>
    /// Entry class started through Run. Nearly all its state is static and shared by the handlers,
    /// so order matters: Show must fill drCommandInfo, sFieldArrays and the dates before any grid
    /// handler runs, and each drill-down handler reads the tk value stored by the handler that
    /// opened its window.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Result of the main stored procedure. Table 0 feeds the main grid, and table 1 supplies
        /// the per-unit rows read by UpdateSummary, GetSum and the F7 totals. The filter table is
        /// appended after them so it travels with the dataset on refresh.
        /// </summary>
        private static DataSet dsGlcd199dv;
        /// <summary>
        /// One-row table bound to the filter form: the date range, two integer flags set to 0 and
        /// mau_bc set to 1 when Show builds it.
        /// </summary>
        private static DataTable dtFilter = new DataTable("Filter");

        public static string LoaiSc = "0";
        /// <summary>
        /// Account of the row that opened the latest Ctrl+F5 or Shift+F5 window. detail_F5 and
        /// dv_F5 read it, so those opening handlers must have run first.
        /// </summary>
        private static string tk = "";
        /// <summary>
        /// Menu command row; its columns supply titles, browse column lists, stored procedure names
        /// and the report file.
        /// </summary>
        private static DataRow drCommandInfo;
        private FormBrowse oBrowse;
        /// <summary>
        /// Windows opened by Ctrl+F5 and Shift+F5, kept in fields so their own F5 handlers can read
        /// the active record.
        /// </summary>
        private static FormBrowse detailCtrlF5;
        private static FormBrowse detailShiftF5;
        private UnitFilterForm loc = null;

        /// <summary>
        /// When non-zero, the second browse column set and the foreign-currency summaries are used;
        /// Show resets it to 0 before building the grid.
        /// </summary>
        private int nMau_bc_nt = 0;

        /// <summary>
        /// Result of the latest Ctrl+F5 or Shift+F5 query; both handlers overwrite this one field.
        /// </summary>
        private static DataTable dataDetailCtrlF5;
        /// <summary>
        /// Single-row header table (period dates and names read from options) that F7 copies into
        /// the report dataset.
        /// </summary>
        static DataTable dtInfo;
        /// <summary>
        /// Main report command built by GenSql and re-executed unchanged by Ctrl+R.
        /// </summary>
        static SqlCommand cmdQuery;
        /// <summary>
        /// Browse column specs split from the command row on '|'. Index 0 is the main grid, 1 the
        /// account detail used by F5 and detail_F5, 2 the Ctrl+F5 grid, 3 the per-unit detail and 4
        /// the Shift+F5 grid.
        /// </summary>
        static string[] sFieldArrays;
        /// <summary>
        /// Period start and end. They are seeded from system variables, overwritten from the filter
        /// form in GenSql, and reused by every drill-down query.
        /// </summary>
        static DateTime _ngay_ct1;
        static DateTime _ngay_ct2;
        /// <summary>
        /// Unit list from the filter form; the default "%" stands until GenSql copies in the
        /// trimmed text box value. A comma after the first character marks a multi-unit run, which
        /// Show uses to pre-filter the grid to the total row.
        /// </summary>
        public static string UnitCode = "%";

        /// <summary>
        /// Sets the namespace, then opens the report for the current menu id.
        /// </summary>
        public override void Run()
        {
            Namespace = "Glcd199dv";
            Show(Menu_Id);
        }

        #region private

        /// <summary>
        /// Drives the whole session: reads the command row, prepares the header and filter tables,
        /// shows the filter dialog, runs the report and shows the main grid modally. After the grid
        /// closes the process exits, so the success path never returns to the caller.
        /// </summary>
        private void Show(string id)
        {
            #region INIT

            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            // Nothing else can be configured without a command row, so the process exits at once.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) Environment.Exit(0);

            // dtInfo gets exactly one row so later code can write to Rows[0] without checking.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("tk", typeof (string)));
            dtInfo.Columns.Add(new DataColumn("ten_tk", typeof (string)));
            dtInfo.Columns.Add(new DataColumn("ten_tk2", typeof (string)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof (DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof (DateTime)));
            dtInfo.Columns.Add(new DataColumn("M_TEN_KTT"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_KTT2"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_GD"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_GD2"));

            dtInfo.Rows.Add(dtInfo.NewRow());

            // If either system variable is missing or not a DateTime, the exception is swallowed.
            // The dates then keep their earlier values, default(DateTime) on first use, and an
            // assignment made before the failure stays.
            try { _ngay_ct1 = (DateTime) SysObj.GetSysVar("M_NGAY_CT1"); _ngay_ct2 = (DateTime) SysObj.GetSysVar("M_NGAY_CT2"); }
            catch { }

            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new[]
                { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });

            dtFilter.Columns.AddRange(new[]
               { new DataColumn("bu_truct", typeof(int)) });

            dtFilter.Columns.AddRange(new[]
               { new DataColumn("bu_tru", typeof(int)) });

            dtFilter.Columns.AddRange(new[]
               { new DataColumn("mau_bc", typeof(int)) });

            // Values map in column order: the two dates, bu_truct = 0, bu_tru = 0 and mau_bc = 1.
            dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2,0,0,1);

            
            #endregion

            #region GET PARAMETER FILTER

            loc = new UnitFilterForm();
            // The form keeps a reference back to this instance.
            loc.Xuly = this;
            loc.DataContext = dtFilter;
            loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());

            // For any language other than V, the title is replaced with the Title2 column.
            if (M_LAN != "V") loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
         
            // Cancelling closes the application unless it runs inside ZalnoVel, in which case
            // Show just returns.
            if (!loc.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown();
            }
            else
            {
                // GenSql reads the dialog's controls, so it must run after ShowDialog returns
                // true.
                GenSql();
                dsGlcd199dv = Sql.ExcuteReader(cmdQuery);

                // A null dataset, or one with no tables, ends the process instead of showing an
                // empty grid.
                if (dsGlcd199dv == null || dsGlcd199dv.Tables.Count == 0)
                {
                    Environment.Exit(0);
                }
                else
                {
                    nMau_bc_nt = 0;

                    // Appending the filter table puts it after the procedure's own tables. Ctrl+R
                    // later moves every table past the procedure's count onto the refreshed
                    // dataset.
                    dsGlcd199dv.Tables.Add(dtFilter);

                    // The header row takes the dates GenSql just read from the filter form, not
                    // the system defaults.
                    dtInfo.Rows[0]["ngay_ct1"] = _ngay_ct1;
                    dtInfo.Rows[0]["ngay_ct2"] = _ngay_ct2;
                    dtInfo.Rows[0]["M_TEN_KTT"] = SysObj.GetOption("M_TEN_KTT").ToString();
                    dtInfo.Rows[0]["M_TEN_KTT2"] = SysObj.GetOption("M_TEN_KTT2").ToString();
                    dtInfo.Rows[0]["M_TEN_GD"] = SysObj.GetOption("M_TEN_GD").ToString();
                    dtInfo.Rows[0]["M_TEN_GD2"] = SysObj.GetOption("M_TEN_GD2").ToString();

                    // nMau_bc_nt is 0 at this point, so V selects Vbrowse1 and other languages
                    // select Ebrowse1. All five column specs come from this one split.
                    if (M_LAN == "V")
                        if (nMau_bc_nt == 0) sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                        else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                    else
                          if (nMau_bc_nt == 0) sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                    else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

                    // Element 0 lists the main grid's columns.
                    var fieldCols = sFieldArrays[0];

                    #endregion

                    #region INIT BROWSE

                    oBrowse = new FormBrowse(SysObj, dsGlcd199dv.Tables[0].DefaultView, fieldCols);
                    // The browse's own F5 event reaches _browser_F5 with a sender and is ignored
                    // there; only the null-sender call from PreviewKeyDown opens the detail.
                    // Ctrl+F5, F7, Ctrl+R and Ctrl+L go straight to their handlers.
                    oBrowse.F5 += _browser_F5;
                    oBrowse.CTRL_F5 += oBrowse_CTRL_F5;
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    oBrowse.frmBrw.PreviewKeyUp += frmBrw_PreviewKeyUp;
                    oBrowse.F7 += _browser_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;

                    #region SuperGridEvents

                    // Loaded sets up bold-row styling once; RecordFilterChanged keeps the footer
                    // totals in step with the unit filter.
                    oBrowse.DataGrid.Loaded += DataGrid_Loaded;
                    oBrowse.DataGrid.RecordFilterChanged += DataGrid_RecordFilterChanged;

                    #endregion

                    // If the toolbar exposes an element named tbReport, a button is added to it
                    // that runs the same code as Ctrl+F5.
                    var tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                    if (tbReport != null)
                    {
                        var tb = tbReport as System.Windows.Controls.ToolBar;

                        var newButton = new ToolBarButton
                        {
                            BorderBrush = System.Windows.Media.Brushes.Transparent,
                            Name = "btnXemct",
                            Text = ("Ps theo tk đối ứng"),
                            ToolTip = ("Ctrl + F5"),
                            ImagePath = @"Images\View.png"
                        };
                        newButton.Click += newButton_Click;

                        // Index 3 places the new button after the first three existing items.
                        tb.Items.Insert(3, newButton);
                        
                    }

                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
                    if (M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

                    // Queued at ApplicationIdle so the grid's field layouts and record filters
                    // exist before they are touched.
                    oBrowse.DataGrid.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Multi-unit run: the grid shows only rows whose ma_dvcs is the total
                        // label, and the footers are computed for that label. Any exception is
                        // only written to the debug output.
                        if (UnitCode.IndexOf(',') > 0)
                        {
                            try
                            {
                                oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions.Add(
                                new ComparisonCondition(ComparisonOperator.Equals,
                                    M_LAN == "V" ? "TỔNG" : "TOTAL"));

                                UpdateSummary(M_LAN == "V" ? "TỔNG" : "TOTAL");
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine(ex.Message);
                            }
                        }
                        else
                        {
                            // Single-unit run: the footers use the unit of the first row of table
                            // 1, if there is one.
                            if (dsGlcd199dv.Tables[1].Rows.Count > 0)
                                UpdateSummary(dsGlcd199dv.Tables[1].Rows[0]["ma_dvcs"].ToString());
                        }
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                    oBrowse.frmBrw.LanguageID = "Glcd199dvBrowse";
                    // ShowDialog blocks until the user closes the main grid.
                    oBrowse.ShowDialog();
                }
                #endregion

                // Reached once the main grid closes, so the whole application ends here.
                Environment.Exit(0);
            }

            
        }

        public void GenSql()
        {
            // Round-tripping through ToString and Parse turns the form's values into DateTime
            // using the current culture.
            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());
            UnitCode = loc.txtMaDVCS.Text.Trim();

            if (loc.lblgccdkt.IsChecked == true)
            {
                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[1]);
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                // This branch passes the text box value untrimmed, while the other branch passes
                // the trimmed UnitCode.
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text;
                cmdQuery.Parameters.Add("@mau_bc", SqlDbType.VarChar).Value = (loc.cboChon_mau.SelectedItem as DataRowView)["file_maubc"].ToString().Trim();
                cmdQuery.Parameters.Add("@Lang", SqlDbType.VarChar).Value = M_LAN;
            }
            else
            {
                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Split('|')[0]);
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = UnitCode;
                cmdQuery.Parameters.Add("@Lang", SqlDbType.VarChar).Value = M_LAN;
            }
        }

        /// <summary>
        /// Reopens the existing filter form instead of creating a new one. isFirstLoad is set to
        /// false before the form becomes visible. The focus call is queued at Background priority
        /// so it runs after the visibility change has been processed.
        /// </summary>
        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = System.Windows.Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.txtNgay_ct1.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Reads the value of the first condition on the ma_dvcs column filter and recomputes the
        /// footers for that unit. With no condition the unit is empty, so UpdateSummary clears its
        /// row filter and the totals cover every row of table 1.
        /// </summary>
        private void DataGrid_RecordFilterChanged(object sender, RecordFilterChangedEventArgs e)
        {   
            string ma_dvcs = "";
            if (oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions.Count > 0)
                ma_dvcs =
                    (((oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions[0] as
                        ComparisonCondition).Value)).ToString();

            UpdateSummary(ma_dvcs);
        }
        
        private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            
            // Plain F5 with no modifiers opens the account detail. Passing a null sender is what
            // lets _browser_F5 proceed, which sets this path apart from the browse's own F5 event.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None  && e.Key == System.Windows.Input.Key.F5)
                _browser_F5(null,null);
        }


        private void dvButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OnShiftF5();

        }

        private void frmBrw_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift && e.Key == System.Windows.Input.Key.F5)
                 {
                 }
        }


        /// <summary>
        /// Rebuilds the main grid's footer from table 1. The table's row filter is set to the given
        /// unit, or cleared when the unit is empty, and GetSum adds up each column over the rows
        /// left visible. Existing definitions are cleared first so repeated calls do not stack
        /// rows. Example: unit "A" sets RowFilter to ma_dvcs = 'A', and no_dk then shows the sum of
        /// no_dk over A's rows.
        /// </summary>
        private void UpdateSummary(string ma_dvcs)
        {

            if (string.IsNullOrEmpty(ma_dvcs)) dsGlcd199dv.Tables[1].DefaultView.RowFilter = "";
            else dsGlcd199dv.Tables[1].DefaultView.RowFilter = string.Format("ma_dvcs = '{0}'", ma_dvcs);
            oBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Clear();

            // Label row under the ma_dvcs column.
            oBrowse.AddValueSummary(new[] { "ma_dvcs" }, new [] { M_LAN == "V" ? "Tổng cộng:" : "Total:" });
            // Each AddValueSummary call places one debit/credit pair of totals under its two
            // columns, formatted with the M_IP_TIEN format string.
            oBrowse.AddValueSummary(new[] { "no_dk", "co_dk" },
                new[] { GetSum("no_dk").ToString(Option.M_IP_TIEN), GetSum("co_dk").ToString(Option.M_IP_TIEN) });
            oBrowse.AddValueSummary(new[] { "ps_no", "ps_co" },
                new[] { GetSum("ps_no").ToString(Option.M_IP_TIEN), GetSum("ps_co").ToString(Option.M_IP_TIEN) });
            oBrowse.AddValueSummary(new[] { "no_ck", "co_ck" },
                new[] { GetSum("no_ck").ToString(Option.M_IP_TIEN), GetSum("co_ck").ToString(Option.M_IP_TIEN) });
            oBrowse.AddValueSummary(new[] { "no_dn", "co_dn" },
                new[] { GetSum("no_dn").ToString(Option.M_IP_TIEN), GetSum("co_dn").ToString(Option.M_IP_TIEN) });
            oBrowse.AddValueSummary(new[] { "ps_no1", "ps_co1" },
                new[] { GetSum("ps_no1").ToString(Option.M_IP_TIEN), GetSum("ps_co1").ToString(Option.M_IP_TIEN) });
            oBrowse.AddValueSummary(new[] { "lk_no", "lk_co" },
                new[] { GetSum("lk_no").ToString(Option.M_IP_TIEN), GetSum("lk_co").ToString(Option.M_IP_TIEN) });

            // Foreign-currency pairs are added only when nMau_bc_nt is non-zero.
            if (nMau_bc_nt != 0)
            {
                oBrowse.AddValueSummary(new[] { "no_dk_nt", "co_dk_nt" },
                    new[] { GetSum("no_dk_nt").ToString(Option.M_IP_TIEN), GetSum("co_dk_nt").ToString(Option.M_IP_TIEN) });
                oBrowse.AddValueSummary(new[] { "ps_no_nt", "ps_co_nt" },
                    new[] { GetSum("ps_no_nt").ToString(Option.M_IP_TIEN), GetSum("ps_co_nt").ToString(Option.M_IP_TIEN) });
                oBrowse.AddValueSummary(new[] { "no_ck_nt", "co_ck_nt" },
                    new[] { GetSum("no_ck_nt").ToString(Option.M_IP_TIEN), GetSum("co_ck_nt").ToString(Option.M_IP_TIEN) });
                oBrowse.AddValueSummary(new[] { "no_dn_nt", "co_dn_nt" },
                    new[] { GetSum("no_dn_nt").ToString(Option.M_IP_TIEN), GetSum("co_dn_nt").ToString(Option.M_IP_TIEN) });
                oBrowse.AddValueSummary(new[] { "ps_no_nt1", "ps_co_nt1" },
                    new[] { GetSum("ps_no_nt1").ToString(Option.M_IP_TIEN), GetSum("ps_co_nt1").ToString(Option.M_IP_TIEN) });
                oBrowse.AddValueSummary(new[] { "lk_no_nt", "lk_co_nt" },
                    new[] { GetSum("lk_no_nt").ToString(Option.M_IP_TIEN), GetSum("lk_co_nt").ToString(Option.M_IP_TIEN) });
            }

        }

        /// <summary>
        /// Attaches a RecordsInViewChanged handler that walks the grid's top-level records each
        /// time the visible records change. It sets bold weight where the row's bold column is "1"
        /// and normal weight otherwise, so rows that are not flagged are reset. Records with no
        /// presenter are skipped. The Loaded handler then removes itself so the inner handler is
        /// attached only once.
        /// </summary>
        void DataGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += delegate(object s, RecordsInViewChangedEventArgs args)
            {

                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;

                    if (record == null) continue;

                    var recordPresenter = RecordPresenter.FromRecord(record);

                    if (recordPresenter != null && record.RecordType == RecordType.DataRecord)
                        if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                        {
                            recordPresenter.FontWeight = System.Windows.FontWeights.Bold;
                        }
                        else
                        {
                            recordPresenter.FontWeight = System.Windows.FontWeights.Normal;
                        }
                }
            };

            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Grid summary calculator that adds a value only when the same record's tk_sc cell is
        /// positive. nSum is reset in BeginCalculation and returned by EndCalculation, so each
        /// calculation starts from zero.
        /// </summary>
        class SumIfSummaryCalculator : SummaryCalculator
        {
            private decimal nSum;

            #region Methods

            public override string Description
            {
                get { return "Sum"; }
            }

            public override string DisplayName
            {
                get { return "Sum"; }
            }

            public override string Name
            {
                get { return "Sum"; }
            }

            public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
            {
                decimal d;
                decimal tk_sc = 0;
                object value = (record as DataRecord).Cells["tk_sc"].Value;
                // A DBNull tk_sc counts as 0, so that record is left out of the sum.
                if (!(value is DBNull)) tk_sc = (decimal)value;

                bool success = this.ToDecimal(dataValue, out d, summaryResult, record);
                if (success && tk_sc > 0)
                {
                    nSum += d;
                    
                }
            }

            public override void BeginCalculation(SummaryResult summaryResult)
            {
                nSum = 0;
            }
            /// <summary>
            /// Accepts numeric column types, including nullable ones once the underlying type is
            /// taken.
            /// </summary>
            public override bool CanProcessDataType(Type dataType)
            {
                Type type = Infragistics.CoreUtilities.GetUnderlyingType(dataType);
                return Infragistics.Windows.Utilities.IsNumericType(type);
            }

            public override object EndCalculation(SummaryResult summaryResult)
            {
                return nSum;
            }

            /// <summary>
            /// Null, DBNull and a zero-length string count as empty.
            /// </summary>
            public bool IsNullOrEmpty(object value)
            {
                if (null == value || DBNull.Value == value)
                    return true;

                string str = value as string;
                if (null != str && 0 == str.Length)
                    return true;

                return false;
            }

            /// <summary>
            /// Converts a cell value to decimal. Empty values, NaN and infinities return false with
            /// number set to 0. Other non-decimal values go through the Infragistics conversion,
            /// and the call succeeds only if that yields a decimal. Example: 2.5 as a double
            /// becomes 2.5m and returns true, while double.NaN returns false before any conversion.
            /// </summary>
            private bool ToDecimal(object val, out decimal number, SummaryResult summaryResult, Record record)
            {
                number = 0;
                if (this.IsNullOrEmpty(val))
                    return false;

                if (!(val is decimal))
                {
                    if (!(val is double) || !Double.IsNaN((double)val))
                    {
                        if (val is double)
                        {
                            if (Double.IsNaN((double)val) || Double.IsInfinity((double)val))
                                return false;
                        }
                        else if (val is float)
                        {
                            if (Single.IsNaN((float)val) || Single.IsInfinity((float)val))
                                return false;
                        }

                        val = Infragistics.CoreUtilities.ConvertDataValue(val, typeof(decimal), null, null);
                    }
                }


                if (val is decimal)
                {
                    number = (decimal)val;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            #endregion
        }

        /// <summary>
        /// Toolbar route to the Ctrl+F5 view.
        /// </summary>
        private void newButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            oBrowse_CTRL_F5(null, null);
        }

        /// <summary>
        /// Opens a window that totals the period's ct00 movements of the active account by contra
        /// account (tk_du). The account is matched as a prefix, so a parent account picks up its
        /// sub-accounts, and the unit is checked with dbo.InList against a comma-separated list.
        /// The footer shows the active row's opening and closing balances, netted to one side, plus
        /// the movement totals. tk keeps the account so detail_F5 can drill further.
        /// </summary>
        private void oBrowse_CTRL_F5(object sender, EventArgs e)
        {

            string detail_cols = sFieldArrays[2];

            // Only a real data row can start the drill-down; summary and other record types
            // return.
            if (oBrowse.DataGrid.ActiveRecord == null || oBrowse.DataGrid.ActiveRecord.RecordType != RecordType.DataRecord)
                return;

            foreach (var item in oBrowse.DataGrid.FieldLayouts[0].RecordFilters)
            {
                Debug.WriteLine(item.FieldName, "RowFilter");
            }

            DataRow drv = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            tk = drv["tk"].ToString().Trim();

            string ma_dvcs = drv["ma_dvcs"].ToString().Trim(); ;
            // The total row, in either language, stands for the whole unit list from the filter.
            if (ma_dvcs == "TỔNG" || ma_dvcs == "TOTAL") ma_dvcs = StartUp.UnitCode;

            // SQL Server allows the IDENTITY() function only in SELECT INTO, so the rows are
            // numbered into #tmp and then selected back.
            var sql = "SELECT IDENTITY(INT,1,1) as stt, c.tk_du, MAX(d.ten_tk) ten_tk,MAX(d.ten_tk2) ten_tk2, " +
                "SUM(c.ps_no) ps_no, SUM(c.ps_no_nt) ps_no_nt,  " +
                "SUM(c.ps_co) ps_co, SUM(c.ps_co_nt) ps_co_nt " +
                "INTO #tmp FROM ct00 c LEFT JOIN dmtk d on c.tk_du = d.tk " +
                "WHERE c.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND c.tk LIKE @tk + '%' AND dbo.InList(ma_dvcs, @ma_dvcs, ',') = 1 " +
                "  GROUP BY c.tk_du; SELECT * FROM #tmp";

            var cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

            Debug.WriteLine(sql, "Ctrl + F5 Command");

            dataDetailCtrlF5 = Sql.ExcuteReader(cmd).Tables[0];
            detailCtrlF5 = new FormBrowse(SysObj, dataDetailCtrlF5.DefaultView, detail_cols);
            detailCtrlF5.F5 += new FormBrowse.GridKeyUp_F5(detail_F5);
            detailCtrlF5.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Tổng hợp ps theo tài khoản đối ứng của tk " + tk);
            if (M_LAN != "V") detailCtrlF5.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Detail of Ref. account " + tk);
            // Compute returns DBNull when the table is empty; these values are passed to the
            // summaries as they are.
            var ps_no_sum = dataDetailCtrlF5.Compute("SUM(ps_no)", "");
            var ps_co_sum = dataDetailCtrlF5.Compute("SUM(ps_co)", "");
            var ps_no_nt_sum = dataDetailCtrlF5.Compute("SUM(ps_no_nt)", "");
            var ps_co_nt_sum = dataDetailCtrlF5.Compute("SUM(ps_co_nt)", "");
            // The balances come from the active row of the main grid through GetDu, not from this
            // query.
            var no_dk_sum = this.GetDu("no_dk");
            var co_dk_sum = this.GetDu("co_dk");
            var no_ck_sum = this.GetDu("no_ck");
            var co_ck_sum = this.GetDu("co_ck");
            decimal no_dk_nt_sum = 0;
            decimal co_dk_nt_sum = 0;
            decimal no_ck_nt_sum = 0;
            decimal co_ck_nt_sum = 0;

            if (nMau_bc_nt != 0)
            {
                no_dk_nt_sum = this.GetDu("no_dk_nt");
                co_dk_nt_sum = this.GetDu("co_dk_nt");
                no_ck_nt_sum = this.GetDu("no_ck_nt");
                co_ck_nt_sum = this.GetDu("co_ck_nt");
            }

            // Netting step: debit minus credit, then the result moves to the side it belongs to.
            // Example: no_dk 500 and co_dk 200 give no_dk 300 and co_dk 0. no_dk 200 and co_dk 500
            // give -300, so co_dk becomes 300 and no_dk 0. Equal amounts give 0 on both sides.
            no_dk_sum -= co_dk_sum;
            no_ck_sum -= co_ck_sum;
            no_dk_nt_sum -= co_dk_nt_sum;
            no_ck_nt_sum -= co_ck_nt_sum;

            if (no_dk_sum > 0) { co_dk_sum = 0; } else { co_dk_sum = -no_dk_sum; no_dk_sum = 0; }
            if (no_ck_sum > 0) { co_ck_sum = 0; } else { co_ck_sum = -no_ck_sum; no_ck_sum = 0; }
            if (no_dk_nt_sum > 0) { co_dk_nt_sum = 0; } else { co_dk_nt_sum = -no_dk_nt_sum; no_dk_nt_sum = 0; }
            if (no_ck_nt_sum > 0) { co_ck_nt_sum = 0; } else { co_ck_nt_sum = -no_ck_nt_sum; no_ck_nt_sum = 0; }

            // Three label rows go under the account-name column for the current language, and the
            // matching amounts go under ps_no and ps_co in the same order, giving opening,
            // movement and closing rows. Each label says debit or credit by which side is left
            // non-zero.
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                    {
                        Value = M_LAN == "V" ? "Số dư " + (no_dk_sum > 0 ? "nợ " : co_dk_sum > 0 ? "có " : "") + "đầu kỳ:" :
                        no_dk_sum > 0 ? "Opening debit balance" : co_dk_sum > 0 ? "Opening credit balance:" : "Opening balance:"
                    },
                Key = "tcDu_dk",
                StringFormat = "{0}",
                SourceFieldName = M_LAN == "V" ? "ten_tk" : "ten_tk2"
            });

            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                    {
                        Value = (M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:")
                    },
                Key = "tcTong_ps",
                StringFormat = "{0}",
                SourceFieldName = M_LAN == "V" ? "ten_tk" : "ten_tk2"
            });
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator
                    {
                        Value = M_LAN == "V" ? "Số dư " + (no_ck_sum > 0 ? "nợ " : co_ck_sum > 0 ? "có " : "") + "cuối kỳ:" :
                        no_ck_sum > 0 ? "Closing debit balance" : co_ck_sum > 0 ? "Closing credit balance:" : "Closing balance:"
                    },
                Key = "tcDu_ck",
                StringFormat = "{0}",
                SourceFieldName = M_LAN == "V" ? "ten_tk" : "ten_tk2"
            });
            // Amount summaries use the M_IP_TIEN format. Each has its own key so every definition
            // stays a separate row.
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator { Value = no_dk_sum },
                Key = "tcNo_dk",
                StringFormat = "{0:" + Option.M_IP_TIEN + "}",
                SourceFieldName = "ps_no"
            });
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator { Value = co_dk_sum },
                Key = "tcCo_dk",
                StringFormat = "{0:" + Option.M_IP_TIEN + "}",
                SourceFieldName = "ps_co"
            });
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator { Value = ps_no_sum },
                Key = "tcPs_no",
                StringFormat = "{0:" + Option.M_IP_TIEN + "}",
                SourceFieldName = "ps_no"
            });
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator { Value = ps_co_sum },
                Key = "tcPs_co",
                StringFormat = "{0:" + Option.M_IP_TIEN + "}",
                SourceFieldName = "ps_co"
            });
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator { Value = no_ck_sum },
                Key = "tcNo_ck",
                StringFormat = "{0:" + Option.M_IP_TIEN + "}",
                SourceFieldName = "ps_no"
            });
            detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new JalroTra.ValueSummaryCalculator { Value = co_ck_sum },
                Key = "tcCo_ck",
                StringFormat = "{0:" + Option.M_IP_TIEN + "}",
                SourceFieldName = "ps_co"
            });
            
            // Foreign-currency amounts use M_IP_TIEN_NT and appear only when nMau_bc_nt is
            // non-zero.
            if (nMau_bc_nt != 0)
            {
                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator { Value = no_dk_nt_sum },
                    Key = "tcNo_dk_nt",
                    StringFormat = "{0:" + Option.M_IP_TIEN_NT + "}",
                    SourceFieldName = "ps_no_nt"
                });
                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator { Value = co_dk_nt_sum },
                    Key = "tcCo_dk_nt",
                    StringFormat = "{0:" + Option.M_IP_TIEN_NT + "}",
                    SourceFieldName = "ps_co_nt"
                });
                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator { Value = ps_no_nt_sum },
                    Key = "tcPs_no_nt",
                    StringFormat = "{0:" + Option.M_IP_TIEN_NT + "}",
                    SourceFieldName = "ps_no_nt"
                });
                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator { Value = ps_co_nt_sum },
                    Key = "tcPs_co_nt",
                    StringFormat = "{0:" + Option.M_IP_TIEN_NT + "}",
                    SourceFieldName = "ps_co_nt"
                });
                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator { Value = no_ck_nt_sum },
                    Key = "tcNo_ck_nt",
                    StringFormat = "{0:" + Option.M_IP_TIEN_NT + "}",
                    SourceFieldName = "ps_no_nt"
                });
                detailCtrlF5.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    Calculator = new JalroTra.ValueSummaryCalculator { Value = co_ck_nt_sum },
                    Key = "tcCo_ck_nt",
                    StringFormat = "{0:" + Option.M_IP_TIEN_NT + "}",
                    SourceFieldName = "ps_co_nt"
                });
            }

            detailCtrlF5.frmBrw.LanguageID = "Glcd199dv_2";
            // Modal; detail_F5 is wired to this window's F5 above.
            detailCtrlF5.ShowDialog();

        }




        /// <summary>
        /// Totals the active account's period movements by unit (ma_dvcs). The footer holds
        /// opening, movement and closing rows built the same way as in the Ctrl+F5 view. The unit
        /// filter matches UnitCode either as a LIKE prefix or through dbo.InList. The account is
        /// kept in tk for dv_F5.
        /// </summary>
        private void OnShiftF5()
        {
            // Element 4 of the browse specs; the drill-down from this window uses element 3.
            string detail_cols = (sFieldArrays[4]);


            if (oBrowse.DataGrid.ActiveRecord == null)
                return;

            DataRowView drv = (oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView;
            tk = drv["tk"].ToString().Trim();

            var sql = "SELECT c.ma_dvcs, MAX(d.ten_dvcs) ten_dvcs,MAX(d.ten_dvcs2) ten_dvcs2, " +
                "SUM(c.ps_no) ps_no, SUM(c.ps_no_nt) ps_no_nt,  " +
                "SUM(c.ps_co) ps_co, SUM(c.ps_co_nt) ps_co_nt " +
                "FROM ct00 c LEFT JOIN dmdvcs d on c.ma_dvcs = d.ma_dvcs " +
                "WHERE c.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND c.tk LIKE @tk + '%' AND (c.ma_dvcs LIKE @ma_dvcs + '%' OR dbo.InList(c.ma_dvcs, @ma_dvcs, ',') = 1) " +
                "  GROUP BY c.ma_dvcs";

            var cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            // Here UnitCode is matched both as a LIKE prefix and as an InList list, so the default
            // "%" matches every unit.
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.UnitCode;

            Debug.WriteLine(sql, "Shift + F5 Command");

            dataDetailCtrlF5 = Sql.ExcuteReader(cmd).Tables[0];
            detailShiftF5 = new FormBrowse(SysObj, dataDetailCtrlF5.DefaultView, detail_cols);
            detailShiftF5.F5 += new FormBrowse.GridKeyUp_F5(dv_F5);
            detailShiftF5.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Tong hop ps theo dvcs ") + StartUp.UnitCode;
            if (M_LAN != "V") detailShiftF5.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Detail of unit ") + StartUp.UnitCode;
            // An empty result makes Compute return DBNull, whose string form is empty, so the sum
            // becomes 0 before the cast is reached.
            decimal ps_no_sum = dataDetailCtrlF5.Compute("SUM(ps_no)", "").ToString().Equals("") ? 0 : (decimal)dataDetailCtrlF5.Compute("SUM(ps_no)", "");
            decimal ps_co_sum = dataDetailCtrlF5.Compute("SUM(ps_co)", "").ToString().Equals("") ? 0 : (decimal)dataDetailCtrlF5.Compute("SUM(ps_co)", "");
            decimal ps_no_nt_sum = dataDetailCtrlF5.Compute("SUM(ps_no_nt)", "").ToString().Equals("") ? 0 : (decimal)dataDetailCtrlF5.Compute("SUM(ps_no_nt)", "");
            decimal ps_co_nt_sum = dataDetailCtrlF5.Compute("SUM(ps_co_nt)", "").ToString().Equals("") ? 0 : (decimal)dataDetailCtrlF5.Compute("SUM(ps_co_nt)", "");
            decimal no_dk_sum = this.GetDu("no_dk");
            decimal co_dk_sum = this.GetDu("co_dk");
            decimal no_ck_sum = this.GetDu("no_ck");
            decimal co_ck_sum = this.GetDu("co_ck");

            decimal no_dk_nt_sum = 0;
            decimal co_dk_nt_sum = 0;
            decimal no_ck_nt_sum = 0;
            decimal co_ck_nt_sum = 0;
            if (nMau_bc_nt != 0)
            {
                no_dk_nt_sum = this.GetDu("no_dk_nt");
                co_dk_nt_sum = this.GetDu("co_dk_nt");
                no_ck_nt_sum = this.GetDu("no_ck_nt");
                co_ck_nt_sum = this.GetDu("co_ck_nt");
            }

            // Same netting as in the Ctrl+F5 view. Example: no_ck 80 and co_ck 30 give 50 debit
            // and 0 credit.
            no_dk_sum -= co_dk_sum;
            no_ck_sum -= co_ck_sum;
            no_dk_nt_sum -= co_dk_nt_sum;
            no_ck_nt_sum -= co_ck_nt_sum;

            if (no_dk_sum > 0) { co_dk_sum = 0; } else { co_dk_sum = -no_dk_sum; no_dk_sum = 0; }
            if (no_ck_sum > 0) { co_ck_sum = 0; } else { co_ck_sum = -no_ck_sum; no_ck_sum = 0; }
            if (no_dk_nt_sum > 0) { co_dk_nt_sum = 0; } else { co_dk_nt_sum = -no_dk_nt_sum; no_dk_nt_sum = 0; }
            if (no_ck_nt_sum > 0) { co_ck_nt_sum = 0; } else { co_ck_nt_sum = -no_ck_nt_sum; no_ck_nt_sum = 0; }

            // Rows are added in order: three labels under the unit-name column, then the opening,
            // movement and closing amounts under ps_no and ps_co.
            detailShiftF5.AddValueSummary(new[] { M_LAN == "V" ? "ten_dvcs" : "ten_dvcs2" }, new[] { M_LAN == "V" ? "Số dư " + (no_dk_sum > 0 ? "nợ " : co_dk_sum > 0 ? "có " : "") + "đầu kỳ:" : no_dk_sum > 0 ? "Opening debit balance" : co_dk_sum > 0 ? "Opening credit balance:" : "Opening balance:" });
            detailShiftF5.AddValueSummary(new[] { M_LAN == "V" ? "ten_dvcs" : "ten_dvcs2" }, new[] { M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" });
            detailShiftF5.AddValueSummary(new[] { M_LAN == "V" ? "ten_dvcs" : "ten_dvcs2" }, new[] { M_LAN == "V" ? "Số dư " + (no_ck_sum > 0 ? "nợ " : co_ck_sum > 0 ? "có " : "") + "cuối kỳ:" : no_ck_sum > 0 ? "Closing debit balance" : co_ck_sum > 0 ? "Closing credit balance:" : "Closing balance:" });
            detailShiftF5.AddValueSummary(new[] { "ps_no", "ps_co" }, new[] { no_dk_sum.ToString(Option.M_IP_TIEN), co_dk_sum.ToString(Option.M_IP_TIEN) });
            detailShiftF5.AddValueSummary(new[] { "ps_no", "ps_co" }, new[] { ps_no_sum.ToString(Option.M_IP_TIEN), ps_co_sum.ToString(Option.M_IP_TIEN) });
            detailShiftF5.AddValueSummary(new[] { "ps_no", "ps_co" }, new[] { no_ck_sum.ToString(Option.M_IP_TIEN), co_ck_sum.ToString(Option.M_IP_TIEN) });

            if (nMau_bc_nt != 0)
            {
                detailShiftF5.AddValueSummary(new[] { "ps_no_nt", "ps_co_nt" }, new[] { no_dk_nt_sum.ToString(Option.M_IP_TIEN_NT), co_dk_nt_sum.ToString(Option.M_IP_TIEN_NT) });
                detailShiftF5.AddValueSummary(new[] { "ps_no_nt", "ps_co_nt" }, new[] { ps_no_nt_sum.ToString(Option.M_IP_TIEN_NT), ps_co_nt_sum.ToString(Option.M_IP_TIEN_NT) });
                detailShiftF5.AddValueSummary(new[] { "ps_no_nt", "ps_co_nt" },
                    new[] { no_ck_nt_sum.ToString(Option.M_IP_TIEN_NT), co_ck_nt_sum.ToString(Option.M_IP_TIEN_NT) });
            }

            detailShiftF5.frmBrw.LanguageID = "Glcd199dv_4";
            detailShiftF5.ShowDialog();
        }

        /// <summary>
        /// Reads a balance field from the main grid's active record. No active record, or a null or
        /// DBNull cell, gives 0. Otherwise the value is cast directly, so the column must hold
        /// decimal.
        /// </summary>
        private decimal GetDu(string fieldName)
        {
            if (oBrowse.ActiveRecord == null) return 0;
            var no = oBrowse.ActiveRecord.Cells[fieldName].Value;
            if (no == null || no is DBNull) return 0;
            return (decimal)no;
        }



        /// <summary>
        /// Drill-down from the Ctrl+F5 window. It lists the ct00 lines whose account starts with
        /// the stored tk, whose contra account starts with the active row's tk_du, and whose unit
        /// is in UnitCode. Lines are ordered by date, the voucher type's stt_ct_nkc, voucher number
        /// and line, with debit lines before credit lines.
        /// </summary>
        private void detail_F5(object sender, EventArgs e)
        {
            string detail_cols = sFieldArrays[1];

            // Anything other than a data record, including null, returns.
            if (!(detailCtrlF5.DataGrid.ActiveRecord is DataRecord))
                return;

            string tk_du = ((detailCtrlF5.DataGrid.ActiveRecord as DataRecord).Cells["tk_du"].Value).ToString();

            // SELECT INTO #tmp lets IDENTITY number the rows, and the final SELECT returns them.
            var sql = "SELECT IDENTITY(INT,1,1) stt, ct.ma_qs, ct.stt_rec, ct.stt_rec0,ct.ma_ct, ct.ngay_ct, ct.so_ct,"+
                "ct.dien_giai, ct.tk, ct.tk_du, ct.ma_kh, ct.ma_vv,ct.ma_dvcs, ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, " +
                " ct.ma_nt, ct.ty_gia, dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp " +
                " FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct "+
                " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh WHERE ct.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND ct.tk LIKE @tk + '%' AND ct.tk_du LIKE @tk_du + '%' AND dbo.InList(ct.ma_dvcs, @ma_dvcs, ',') = 1 "+
                "ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec0, "+
                "CASE WHEN ct.ps_no > 0 THEN 0 ELSE 1 END, tk, tk_du, ma_vv; SELECT * FROM #tmp";

            var cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk.Trim();
            cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = tk_du.Trim();
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.UnitCode.Trim();

            DataTable dataDetail = Sql.ExcuteReader(cmd).Tables[0];
            FormBrowse fb2 = new FormBrowse(SysObj, dataDetail.DefaultView, detail_cols);

            fb2.frmBrw.Title = JalroTra.StartupBase.M_LAN.Equals("V")?LorlaNor.SysFunc.Cat_Dau("Chi tiết ps của tài khoản " + tk + ", đối ứng với tk " + tk_du)
                :LorlaNor.SysFunc.Cat_Dau("Details of account " + tk + ", reference to account " + tk_du);
            fb2.frmBrw.LanguageID = "Glcd199dv_3";
            fb2.ShowDialog();
        }


        /// <summary>
        /// Drill-down from the Shift+F5 window. It lists ct00 lines for the stored account prefix
        /// and the active row's unit, which is matched as a LIKE prefix. No row number is
        /// generated, so no temporary table is used.
        /// </summary>
        private void dv_F5(object sender, EventArgs e)
        {
            string detail_cols = sFieldArrays[3];

            // A null active record returns.
            if (detailShiftF5.DataGrid.ActiveRecord == null)
                return;

            string ma_dvcs = ((detailShiftF5.DataGrid.ActiveRecord as DataRecord).Cells["ma_dvcs"].Value).ToString();

            var sql = "SELECT ct.stt_rec, ct.stt_rec0, ct.ma_ct, ct.ngay_ct, ct.so_ct,"+
                "ct.dien_giai, ct.tk, ct.tk_du, ct.ma_kh, ct.ma_vv, ct.ma_dvcs,"+
                "ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt,  ct.ma_nt, ct.ty_gia, "+
                "dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 "+
                " FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct "+
                " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh WHERE ct.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND ct.tk LIKE @tk + '%' AND ct.ma_dvcs LIKE @ma_dvcs + '%' "+
                "ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec0, "+
                "CASE WHEN ct.ps_no > 0 THEN 0 ELSE 1 END, tk, tk_du, ma_vv";

            var cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

            DataTable dataDetail = Sql.ExcuteReader(cmd).Tables[0];
            FormBrowse fb2 = new FormBrowse(SysObj, dataDetail.DefaultView, detail_cols);

            fb2.frmBrw.Title = JalroTra.StartupBase.M_LAN.Equals("V")?LorlaNor.SysFunc.Cat_Dau("Chi tiết ps của tài khoản " + tk + ", đối ứng với tk ")
                :LorlaNor.SysFunc.Cat_Dau("Details of account " + tk + ", reference to account ");
            fb2.frmBrw.LanguageID = "Glcd199dv_5";
            fb2.ShowDialog();
        }


        /// <summary>
        /// Sums one column over the rows of table 1 that pass the RowFilter set by UpdateSummary;
        /// an empty view gives 0. Each cell is cast to decimal directly.
        /// </summary>
        private decimal GetSum(string fieldName)
        {
            if (dsGlcd199dv.Tables[1].DefaultView.Count == 0) return 0;
            object sum = dsGlcd199dv.Tables[1].DefaultView.Cast<DataRowView>().Sum(x => (decimal)x[fieldName]);
            if (sum == null || sum is DBNull) return 0;
            return (decimal)sum;
        }


        /// <summary>
        /// Refresh: re-runs the saved cmdQuery with the same parameters and moves the extra tables
        /// onto the new dataset. It then rebinds the grid, rebuilds the footers and restores the
        /// active row by index. If either dataset is null, the old data stays.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet dt1 = Sql.ExcuteReader(cmdQuery);
            if (dsGlcd199dv == null || dt1 == null) return;

            DataTable t;

            string rowFilter = dsGlcd199dv.Tables[0].DefaultView.RowFilter;

            DataRecord record = oBrowse.ActiveRecord;
            int activeindex = 0;
            if (record != null) activeindex = record.Index;

            // Moves every table past the new result's count, such as the filter table, from the
            // old dataset to the new one. A DataTable can belong to only one DataSet, so it is
            // removed before being added. The loop needs no increment because RemoveAt shifts the
            // next table to index i. Example: new result 2 tables, old 3: the table at index 2
            // moves and the loop stops.
            for (int i = dt1.Tables.Count; i < dsGlcd199dv.Tables.Count; )
            {
                t = dsGlcd199dv.Tables[i];
                dsGlcd199dv.Tables.RemoveAt(i);
                dt1.Tables.Add(t);
            }

            dsGlcd199dv = dt1;

            
            oBrowse.DataGrid.DataSource = dsGlcd199dv.Tables[0].DefaultView;

            // The old footer definitions are cleared before the browse re-adds its own fields and
            // UpdateSummary adds the unit totals.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            //Add Fields
            oBrowse.UpdateSumaryFields();

            // The earlier active index is reused only if it still exists among the new records.
            if (activeindex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[activeindex];

            // The unit filter left on the grid decides which rows of the new table 1 are totaled.
            string ma_dvcs = "";
            if (oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions.Count > 0)
                ma_dvcs =
                    (((oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions[0] as
                        ComparisonCondition).Value)).ToString();

            UpdateSummary(ma_dvcs);

            oBrowse.SetActiveRecord();
        }



        /// <summary>
        /// Opens the account detail ledger for the active main row. It lists every ct00 line of the
        /// period whose account starts with the row's tk and whose unit is in the row's unit list,
        /// then adds opening, movement and closing rows to the footer. The early return on a
        /// non-null sender means it acts only on the null-sender call from frmBrw_PreviewKeyDown.
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {

            if (sender != null) return;
            string detail_cols = sFieldArrays[1];

            if (oBrowse.DataGrid.ActiveRecord == null || (oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem == null)
                return;
            DataRow drv = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            string ma_dvcs = drv["ma_dvcs"].ToString().Trim();
            // Only the total label of the current language is replaced with UnitCode here.
            if (ma_dvcs == (M_LAN == "V" ? "TỔNG" : "TOTAL")) ma_dvcs = StartUp.UnitCode;

            var sql = "SELECT IDENTITY(INT,1,1) as stt, ct.ma_dvcs, ct.ma_qs, ct.stt_rec, ct.stt_rec0,ct.ma_ct, ct.ngay_ct, ct.so_ct,ct.dien_giai,"+
                " ct.tk, ct.tk_du, ct.ma_nt, ct.ty_gia,  ct.ma_kh, ct.ma_vv,ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, " +
                "dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp  " +
                "FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct " +
                " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh WHERE ct.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND ct.tk LIKE @tk + '%' "+
                " AND dbo.InList(ct.ma_dvcs, @ma_dvcs, ',') = 1 " +
                "ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec0, CASE WHEN ct.ps_no > 0 THEN 0 ELSE 1 END; SELECT * FROM #tmp";

            var cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = drv["tk"].ToString().Trim();
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

            DataTable dataDetail = Sql.ExcuteReader(cmd).Tables[0];

            FormBrowse fb2 = new FormBrowse(SysObj, dataDetail.DefaultView, detail_cols);

            fb2.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(string.Format("So chi tiet cua tk {0}, DVCS: {1}", 
                drv["tk"].ToString().Trim(), ma_dvcs));
            if (M_LAN != "V") fb2.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(string.Format("Detail of account {0}, DVCS: {1}", 
                drv["tk"].ToString().Trim(), ma_dvcs));

            #region dong du - no co 

            // Opening balance from the row, netted to one side. Example: no_dk 100 and co_dk 40
            // give 60 debit. no_dk 40 and co_dk 100 give 60 credit. Equal values give 0 on both
            // sides. The foreign-currency pair is netted the same way.
            object duT = drv["no_dk"];
            decimal nodk, codk;
            if (duT is System.DBNull || duT == null) nodk = 0;
            else nodk = (decimal)duT;
            duT = drv["co_dk"];
            if (duT is System.DBNull || duT == null) codk = 0;
            else codk = (decimal)duT;
            if (nodk > codk) { nodk -= codk; codk = 0; }
            else
            {
                codk -= nodk;
                nodk = 0;
            }

            duT = drv["no_dk_nt"];
            decimal nodk_nt, codk_nt;
            if (duT is System.DBNull || duT == null) nodk_nt = 0;
            else nodk_nt = (decimal)duT;
            duT = drv["co_dk_nt"];
            if (duT is System.DBNull || duT == null) codk_nt = 0;
            else codk_nt = (decimal)duT;
            if (nodk_nt > codk_nt) { nodk_nt -= codk_nt; codk_nt = 0; }
            else { codk_nt -= nodk_nt; nodk_nt = 0; }

            // The label goes in dien_giai and the amounts in the four debit/credit columns: local
            // amounts use M_IP_TIEN and foreign ones M_IP_TIEN_NT.
            fb2.AddValueSummary(new[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                new[] { M_LAN == "V" ? "Số dư " + (nodk > 0 ? "nợ " : codk > 0 ? "có " : "") + "đầu kỳ:" :
                nodk > 0 ? "Opening debit balance:" : codk > 0 ? "Opening credit balance:" : "Opening balance:",
                    nodk.ToString(Option.M_IP_TIEN),
                    codk.ToString(Option.M_IP_TIEN),
                    nodk_nt.ToString(Option.M_IP_TIEN_NT),
                    codk_nt.ToString(Option.M_IP_TIEN_NT)});

            decimal no, co, no_nt, co_nt;
            // With no detail lines the movement totals are 0; otherwise they are the column sums
            // of the result.
            if (dataDetail.Rows.Count == 0)
                no_nt = co_nt = co = no = 0;
            else
            {
                no = Convert.ToDecimal(dataDetail.Compute("Sum(ps_no)", ""));
                co = Convert.ToDecimal(dataDetail.Compute("Sum(ps_co)", ""));
                no_nt = Convert.ToDecimal(dataDetail.Compute("Sum(ps_no_nt)", ""));
                co_nt = Convert.ToDecimal(dataDetail.Compute("Sum(ps_co_nt)", ""));
            }

            fb2.AddValueSummary(new[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new[] { M_LAN == "V" ? "Số phát sinh trong kỳ:" : "Total arising amount:", no.ToString(Option.M_IP_TIEN), co.ToString(Option.M_IP_TIEN), no_nt.ToString(Option.M_IP_TIEN_NT), co_nt.ToString(Option.M_IP_TIEN_NT) });

            // Closing balance, netted like the opening one; Convert.ToDecimal accepts any numeric
            // cell type here.
            duT = drv["no_ck"];
            if (duT is System.DBNull || duT == null) no = 0;
            else no = Convert.ToDecimal(duT);
            duT = drv["co_ck"];
            if (duT is System.DBNull || duT == null) co = 0;
            else co = Convert.ToDecimal(duT);
            if (no > co) { no -= co; co = 0; }
            else { co -= no; no = 0; }

            duT = drv["no_ck_nt"];
            if (duT is System.DBNull || duT == null) no_nt = 0;
            else no_nt = Convert.ToDecimal(duT);
            duT = drv["co_ck_nt"]; 
            if (duT is System.DBNull || duT == null) co_nt = 0;
            else co_nt = Convert.ToDecimal(duT);
            if (no_nt > co_nt) { no_nt -= co_nt; co_nt = 0; }
            else { co_nt -= no_nt; no_nt = 0; }

            fb2.AddValueSummary(new[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                new[] { M_LAN == "V" ? "Số dư " + (no > 0 ? "nợ " : co > 0 ? "có " : "") + "cuối kỳ:" :
                no > 0 ? "Closing debit balance:" : co > 0 ? "Closing credit balance:" : "Closing balance:",
                    no.ToString(Option.M_IP_TIEN),
                    co.ToString(Option.M_IP_TIEN),
                    no_nt.ToString(Option.M_IP_TIEN_NT),
                    co_nt.ToString(Option.M_IP_TIEN_NT)});



           
            #endregion

            fb2.frmBrw.LanguageID = "Glcd199dv_4";

            fb2.ShowDialog();

            


        }

        /// <summary>
        /// Builds the print dataset. It holds the header row from dtInfo and a copy of the main
        /// table, which go with the grid to DSCopyWithFilter under the name Table. It adds a
        /// one-row table named Table1 that totals the decimal columns of table 1. Those totals use
        /// the grid's ma_dvcs condition as their filter, or cover all rows when there is none.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            ReportManager reportManager = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            ds.Tables.Add(dsGlcd199dv.Tables[0].Copy());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "Table");

            string filter = "";

            if (oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions.Count > 0)
            {
                filter = (((oBrowse.DataGrid.FieldLayouts[0].RecordFilters["ma_dvcs"].Conditions[0] as
                        ComparisonCondition).Value)).ToString();

                filter = string.Format("ma_dvcs = '{0}'", filter);
            }

            var dtSum = dsGlcd199dv.Tables[1];
            // Clone copies only the schema, so the single new row starts empty and its non-decimal
            // columns stay null.
            DataTable dtSum1 = dsGlcd199dv.Tables[1].Clone();
            dtSum1.Rows.Add(dtSum1.NewRow());
            foreach (DataColumn item in dtSum1.Columns)
            {
                if (item.DataType == typeof(decimal))
                    dtSum1.Rows[0][item.ColumnName] = dtSum.Compute(string.Format("SUM({0})", item.ColumnName), filter);
            }
            
            dtSum1.TableName = "Table1";
            ds.Tables.Add(dtSum1);

            reportManager.Preview(ds);
        }

        #endregion
    }
}
