/*
 * Runs a stock-card report. Run reads the menu command's configuration row and opens the search
 * form. CallGridVouchers runs the command's stored procedure and shows the rows in a browse grid,
 * under four summary lines: opening balance, receipts, issues and closing balance. The first call
 * with isFirstLoad true builds the SqlCommand, the browse form and its key handlers, then blocks
 * in ShowDialog. Later calls from the CTRL_R handler reuse that command and browse form and rebind
 * the grid. Static fields carry this state between calls, and DataSourceReport keeps the tables
 * named "Table" and "Table1" for the F7 preview.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Infragistics.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Presentation;
using System.Windows.Threading;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.Controls;
using JalroTra;
using SmReport;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.DataPresenter;
using System.Linq;

namespace ZCINSO1
{
    /// <summary>
    /// SysObj, Menu_Id, M_LAN and Namespace are used here without being declared, so they come from
    /// StartupBase.
    /// </summary>
    class StartUp : StartupBase
    {
        #region "Declare variable"

        /// <summary>
        /// The search form is kept for the whole run: CTRL_L shows it again, and CTRL_R reads its
        /// current field values.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Created only on the first load; every refresh rebinds this same browse form.
        /// </summary>
        private static FormBrowse oBrowse;
        /// <summary>
        /// Holds exactly two tables, "Table" (detail rows) and "Table1" (balances), replaced on
        /// each load; F7 previews from it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// The menu command's configuration row; the stored procedure, report file, title and
        /// column-spec columns are all read from it.
        /// </summary>
        private static DataRow CommandInfo = null;
         /// <summary>
         /// Kept so that refreshes and F7 use the kind chosen at first load; GetTableShow only maps
         /// 0 and 1, and any other value gives an empty column spec.
         /// </summary>
         private static int KindStyleReport = -1; // -1: ALL , 0: Vouchers, 1: Detail
         public static string Ma_ct = "";

         public static DateTime M_ngay_ct0;
        public static string M_ma_nt0 = "";
        /// <summary>
        /// Built once on first load; later calls only overwrite its parameter values, so a
        /// non-first call before a first one would fail on null.
        /// </summary>
        private static SqlCommand cmd;
        #endregion

        public override void Run()
        {
            Namespace = "ZCINSO1";

            try
            {
                // If no configuration row is found, no form is shown and the process goes straight
                // on to exit.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // The direct cast throws if the system variable is not a DateTime; the catch below
                // logs it and the process still exits.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                if (CommandInfo != null)
                {
                    Ma_ct = CommandInfo["parameter"].ToString();
                    _frmSearch = new FrmLoc();
                    // A language of "V" uses the "bar" column for the title; any other language
                    // uses "bar2".
                    _frmSearch.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) 
                                                                : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    // Blocks until the search form closes; the report grid is opened from within
                    // that form's lifetime.
                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            // Ends the process once the dialog returns, whether or not an exception was logged.
            Environment.Exit(0);
        }

        #region "Calculated Grid Report"


        /// <summary>
        /// Must be called with isFirstLoad true before any call with false, since the refresh
        /// branch uses cmd and oBrowse created in the first branch.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string ma_kho, string ten_kho, string ma_vt, string ten_vt,
                                                    object StartDate, object EndDate, string filter, int KindReport)
        {
            try
            {
                KindStyleReport = KindReport;

                DataTable _MainDataSource, _TableTemp;

                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // The procedure name is joined into the command text from the configuration
                    // row; the three placeholders are filled by the parameters below.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition";
                    // An empty date becomes an empty string; otherwise the boxed value is cast to
                    // DateTime and formatted as an eight-digit year-month-day string.
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char, 16).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = filter;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;

                    // The result must contain at least two tables: the detail rows, then a
                    // balances table whose first row supplies the opening and closing figures.
                    DataSet ds = SysObj.ExcuteReader(cmd);

                    _MainDataSource = ds.Tables[0];
                    _TableTemp = ds.Tables[1];
                    // Both tables are detached from ds first, because an ADO.NET DataTable can
                    // belong to only one DataSet and adding it to DataSourceReport would otherwise
                    // throw.
                    ds.Tables.Remove(_TableTemp);
                    ds.Tables.Remove(_MainDataSource);
                    _MainDataSource.TableName = "Table";
                    _TableTemp.TableName = "Table1";

                    DataSourceReport.Tables.Add(_MainDataSource);
                    DataSourceReport.Tables.Add(_TableTemp);

                  
                    KindStyleReport = KindReport;
                    // The grid binds to the table's DefaultView, and GetTableShow supplies the
                    // column spec for the chosen report kind.
                    oBrowse = new FormBrowse(SysObj, _MainDataSource.DefaultView, GetTableShow(KindStyleReport));
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    // For example, in English with ma_kho "K1" and ma_vt "V1" this gives "Stock
                    // card: Stock - K1, Material - V1"; an empty ma_kho drops the stock part.
                    oBrowse.frmBrw.Title =
                        SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Thẻ kho" : "Stock card") 
                                    + (!string.IsNullOrEmpty(ma_kho) ? (M_LAN.Equals("V") ? ": Kho - " : ": Stock - ") + ma_kho : "")
                                    + ", "
                                    + (M_LAN.Equals("V") ? "Vat tu" : "Material") + " - " + ma_vt);
                }
                else //isFirstLoad = False
                {
                    // Uses the stored kind rather than the KindReport argument, so the column
                    // layout stays as it was first chosen.
                    String _TableShow = GetTableShow(KindStyleReport);

                    //Prepare Parameter

                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    // Overwrites the values on the command built at first load; no parameters are
                    // added again.
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@Ma_ct"].Value = Ma_ct;
                    //Get Data Source from Stored Procedure
                    if (DataSourceReport.Tables.Contains("Table"))
                        DataSourceReport.Tables.Remove("Table");
                    // The old tables are removed by name before the new ones are added, since
                    // DataSet table names must be unique.
                    if (DataSourceReport.Tables.Contains("Table1"))
                        DataSourceReport.Tables.Remove("Table1");

                    DataSet ds = SysObj.ExcuteReader(cmd);

                    _MainDataSource = ds.Tables[0];
                    _TableTemp = ds.Tables[1];
                    ds.Tables.Remove(_TableTemp);
                    ds.Tables.Remove(_MainDataSource);
                    _MainDataSource.TableName = "Table";
                    _TableTemp.TableName = "Table1";
               
              
                    // The old layout is dropped and a new one is built from the fresh table, so
                    // the columns match whatever the procedure now returns.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    FieldLayout _fieldLayout1 = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, _TableShow, _MainDataSource);

                    oBrowse.DataGrid.FieldLayouts.Add(_fieldLayout1);
                    // Sum fields are registered from the same column spec as the layout.
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, _TableShow);

                    oBrowse.DataGrid.DataSource = _MainDataSource.DefaultView;

                    DataSourceReport.Tables.Add(_MainDataSource);
                    DataSourceReport.Tables.Add(_TableTemp);
                    //3. Tieu de bao gpm detail or per vouches

                    oBrowse.frmBrw.Title =
                        SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Thẻ kho" : "Stock card")
                                    + (!string.IsNullOrEmpty(ma_kho) ? (M_LAN.Equals("V") ? ": Kho - " : ": Stock - ") + ma_kho : "")
                                    + ", "
                                    + (M_LAN.Equals("V") ? "Vat tu" : "Material") + " - " + ma_vt);

                    //4. Delete Old Sumary before add new
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    // Runs after the old summary definitions are cleared, so the four summary
                    // lines added below are not doubled on each refresh.
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                //5.1 Add summary for rowT1
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new
                    SummaryDefinition()
                {
                    SourceFieldName = M_LAN.Equals("V") ? "ten_kh" : "ten_kh2",
                    StringFormat = M_LAN.Equals("V") ? "Tồn đầu kỳ:" : "Opening stock:",
                    Calculator = new ValueSummaryCalculator()
                });

                // A non-negative opening quantity goes in the receipt column; a negative one is
                // negated into the issue column. For example, tondk -5 leaves sl_nhap blank and
                // shows 5 under sl_xuat.
                if (ToDec(_TableTemp.Rows[0]["tondk"]) >= 0)
                {
                    oBrowse.AddValueSummary(new string[] { "sl_nhap" }, new string[] { _TableTemp.Rows[0]["tondk"].ToString() });
                    oBrowse.AddValueSummary(new string[] { "sl_xuat" }, new string[] { " " });
                }
                else
                {
                    oBrowse.AddValueSummary(new string[] { "sl_nhap" }, new string[] { " " });
                    oBrowse.AddValueSummary(new string[] { "sl_xuat" }, new string[] { (-ToDec(_TableTemp.Rows[0]["tondk"])).ToString() });
                }

                // The opening value follows the same sign rule between the receipt and issue
                // amount columns.
                if (ToDec(_TableTemp.Rows[0]["dudk"]) >= 0)
                {
                    oBrowse.AddValueSummary(new string[] { "tien_nhap" }, new string[] { _TableTemp.Rows[0]["dudk"].ToString() });
                    oBrowse.AddValueSummary(new string[] { "tien_xuat" }, new string[] { " " });

                }
                else
                {
                    oBrowse.AddValueSummary(new string[] { "tien_nhap" }, new string[] { " " });
                    oBrowse.AddValueSummary(new string[] { "tien_xuat" }, new string[] { (-ToDec(_TableTemp.Rows[0]["dudk"])).ToString() });
                }

                // The opening foreign-currency value follows the same sign rule.
                if (ToDec(_TableTemp.Rows[0]["du_ntdk"]) >= 0)
                {
                    oBrowse.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { _TableTemp.Rows[0]["du_ntdk"].ToString() });
                    oBrowse.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { " " });

                }
                else
                {
                    oBrowse.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { " " });
                    oBrowse.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { (-ToDec(_TableTemp.Rows[0]["du_ntdk"])).ToString() });
                }
                //5.2 Add summary for rowT2
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new
                     SummaryDefinition()
                 {
                     SourceFieldName = M_LAN.Equals("V") ? "ten_kh" : "ten_kh2",
                     StringFormat = M_LAN.Equals("V") ? "Nhập trong kỳ:" : "Receipt in period:",
                     Calculator = new ValueSummaryCalculator()
                 });

                // The format comes from an option, so a value of N2 would give "{0:N2}"; these
                // totals sum the receipt columns over the grid's rows.
                oBrowse.AddTotalSummary(new string[] { "sl_nhap" }, "{0:" + SysObj.GetOption("M_IP_SL").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_nt_n" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_nhap" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);


                // Blanks the issue columns on the receipts line so that only receipt totals show
                // there.
                oBrowse.AddValueSummary(new string[] { "sl_xuat", "tien_xuat", "tien_nt_x" }, new string[] { " " });

                //5.2.1 Add value		
                if (_MainDataSource.Rows.Count > 0)
                {
                    decimal sl_nhap = _MainDataSource.Select("1=1").Sum(p => p.Field<decimal>("sl_nhap")),
                                tien_nhap = _MainDataSource.Select("1=1").Sum(p => p.Field<decimal>("tien_nhap")),
                                tien_nt_n = _MainDataSource.Select("1=1").Sum(p => p.Field<decimal>("tien_nt_n"));
                }


                //5.3 Add summary for rowT3
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new
                     SummaryDefinition()
                 {
                     SourceFieldName = M_LAN.Equals("V") ? "ten_kh" : "ten_kh2",
                     StringFormat = M_LAN.Equals("V") ? "Xuất trong kỳ:" : "Issue in period:",
                     Calculator = new ValueSummaryCalculator()
                 });


                // Same totals as the receipts line, but over the issue columns, with the matching
                // format options.
                oBrowse.AddTotalSummary(new string[] { "sl_xuat" }, "{0:" + SysObj.GetOption("M_IP_SL").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_nt_x" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_xuat" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);

                // Blanks the receipt columns on the issues line.
                oBrowse.AddValueSummary(new string[] { "sl_nhap", "tien_nhap", "tien_nt_n" }, new string[] { " " });

                //5.3.1 Add value		
                if (_MainDataSource.Rows.Count > 0)
                {
                    decimal sl_xuat = _MainDataSource.Select("1=1").Sum(p => p.Field<decimal>("sl_xuat")),
                                tien_xuat = _MainDataSource.Select("1=1").Sum(p => p.Field<decimal>("tien_xuat")),
                                tien_nt_x = _MainDataSource.Select("1=1").Sum(p => p.Field<decimal>("tien_nt_x"));
                }
                //5.4 Add summary for rowT4
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new
                     SummaryDefinition()
                 {
                     SourceFieldName = M_LAN.Equals("V") ? "ten_kh" : "ten_kh2",
                     StringFormat = M_LAN.Equals("V") ? "Tồn cuối kỳ:" : "Closing stock:",
                     Calculator = new ValueSummaryCalculator()
                 });

                // Closing balances use the same sign rule, each checked separately; zero counts as
                // non-negative and shows as 0 in the receipt column.
                if (ToDec(_TableTemp.Rows[0]["tonck"]) >= 0)
                    oBrowse.AddValueSummary(new string[] { "sl_nhap" }, new string[] { _TableTemp.Rows[0]["tonck"].ToString() });

                if (ToDec(_TableTemp.Rows[0]["tonck"]) < 0)
                    oBrowse.AddValueSummary(new string[] { "sl_xuat" }, new string[] { (-ToDec(_TableTemp.Rows[0]["tonck"])).ToString() });

                if (ToDec(_TableTemp.Rows[0]["duck"]) >= 0)
                    oBrowse.AddValueSummary(new string[] { "tien_nhap" }, new string[] { _TableTemp.Rows[0]["duck"].ToString() });

                if (ToDec(_TableTemp.Rows[0]["du_ntck"]) >= 0)
                    oBrowse.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { _TableTemp.Rows[0]["du_ntck"].ToString() });


                if (ToDec(_TableTemp.Rows[0]["duck"]) < 0)
                    oBrowse.AddValueSummary(new string[] { "tien_xuat" }, new string[] { (-ToDec(_TableTemp.Rows[0]["duck"])).ToString() });

                if (ToDec(_TableTemp.Rows[0]["du_ntck"]) < 0)
                    oBrowse.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { (-ToDec(_TableTemp.Rows[0]["du_ntck"])).ToString() });

               
                // Only the first load opens the grid dialog; refreshes update the already open
                // grid in place.
                if (isFirstLoad)
                {
                   

                    string form_id = "ZCINSO1";

                    
                    // The language ID is the form id joined to "_1", giving "ZCINSO1_1".
                    oBrowse.frmBrw.LanguageID = form_id + "_" + "1";
                    oBrowse.ShowDialog();

                    // Runs only after the grid dialog is closed, so the search form stays open
                    // behind the grid while it is in use.
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged here and not rethrown, so a failed refresh leaves whatever
                // grid state was reached.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }


        #endregion

        /// <summary>
        /// Shows the search form again without changing the grid; isFirstLoad false tells the form
        /// its next search is a refresh.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;

            // Background priority defers the focus call until after the form has been laid out and
            // shown.
            _frmSearch.Dispatcher.BeginInvoke(
                       new Action(() => _frmSearch.TxtStartDateTime.Focus()),
                       DispatcherPriority.Background);

            // Closing is cancelled and the form is hidden instead, so it stays available for the
            // next CTRL_L and for CTRL_R to read.
            _frmSearch.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }
        #region "Common Function"
        /// <summary>
        /// Null and DBNull count as zero; any other value must already be a boxed decimal, or the
        /// unboxing cast throws.
        /// </summary>
        private static decimal ToDec(object value)
        {
            if (value == null || value is DBNull) return 0;
            return (decimal)value;
        }
        #endregion

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {

            // The filter, codes, names and dates are read from the search form as it stands now.
            string _strFilter = _frmSearch.GetFilter();

            // Rebuilds the grid from the current search values with the stored report kind; the
            // grid dialog stays open.
            CallGridVouchers(false, _frmSearch.txtKho.Text, _frmSearch.lblTenKho.Text, _frmSearch.txtVatTu.Text, _frmSearch.lblTenVT.Text,
                                        (object)_frmSearch.TxtStartDateTime.Value, (object)_frmSearch.TxtEndDateTime.Value, _strFilter, KindStyleReport);
             
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from the configuration row, and the kind is the one stored at
            // first load.
            ReportManager r = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

            // Runs on the "Table" entry of DataSourceReport before the preview; ResetFilter runs
            // on the same entry afterward, and both take the dataset by ref.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "Table");

            r.Preview(DataSourceReport);

            SysFunc.ResetFilter(ref DataSourceReport, "Table");

        }


        /// <summary>
        /// Picks the column spec from the configuration row: a language option of "V"
        /// (case-insensitive) reads the V columns, any other reads the E columns, and kind 0 or 1
        /// picks browse1 or browse2.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            String _TableShow = String.Empty;
            // Reads the language from the options and upper-cases it here, unlike the title code,
            // which compares M_LAN directly.
            string m_lan = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (m_lan)
            {
                case "V": // Vietnamese
                    switch (KindReport)
                    {
                        case 0:
                            _TableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            _TableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:       // English
                    switch (KindReport)
                    {
                        case 0:
                            _TableShow = CommandInfo["Ebrowse1"].ToString();
                            break;

                        case 1:
                            _TableShow = CommandInfo["Ebrowse2"].ToString();
                           
                            break;
                    }
                    break;
            }
            // Returns an empty string when the kind is neither 0 nor 1, including the default of
            // -1.
            return _TableShow;
        }

    }
}
