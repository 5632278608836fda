/*
 * Runs a two-level ledger-style report: a search form collects the period, filter and grouping,
 * and a summary browse grid then lists rows from the first stored procedure named in the command
 * record. Run loads the command record and options, then shows FrmLoc, which calls
 * CallGridVouchers with isFirstLoad true to build the SqlCommand, fill DataSourceReport and open
 * the grid. Ctrl+R re-enters CallGridVouchers with isFirstLoad false to re-run that same command,
 * F7 previews DataSourceReport as a printed report, and F5 opens a detail grid for the active row
 * using the second stored procedure. All state lives in static fields, so Run has to come before
 * any other call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.SqlClient;


using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using Infragistics.Windows.DataPresenter;

namespace ZCCOVVCD3
{
    /// <summary>
    /// Entry class for this command. JalroTra.StartupBase supplies SysObj, Menu_Id and M_LAN, and
    /// the base host calls Run.
    /// </summary>
    class StartUp: JalroTra.StartupBase
    {
        /// <summary>
        /// The search form stays open behind the browse grid because the Ctrl+R and F5 handlers
        /// read its controls. CallGridVouchers closes it only after the grid dialog returns.
        /// </summary>
        private static FrmLoc _frmSearch;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Row read once in Run. Its columns bar, bar2, store_proc, rep_file, Vbrowse1/2 and
        /// Ebrowse1/2 drive titles, procedure names, the report file and column layouts everywhere
        /// below.
        /// </summary>
        private static DataRow CommandInfo;
        public static string M_ma_nt0;
        private static string M_IP_TIEN;
        private static string M_IP_TIEN_NT;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Built on the first load and executed again unchanged on every Ctrl+R refresh, so
        /// refreshes reuse the first load's parameter values.
        /// </summary>
        private static SqlCommand cmd;


        /// <summary>
        /// Report data source holding tbInfo (header values), tbDetail and tbTotal. It is rebuilt
        /// on first load and has only its two result tables replaced on refresh, and F7 previews
        /// it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();

        /// <summary>
        /// Reads the command definition and number-format options, then opens the search dialog
        /// modally. Every exception is logged through ErrorLog and not rethrown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "ZCCOVVCD3";
            try
            {
                // A null result means the menu id has no command row; the method shows a message
                // and returns before any option or form is touched.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                if (CommandInfo == null)
                {
                    JalroTra.ExMessageBox.Show(3810, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Outside the ZalnoVel host the whole application shuts down; inside it only
                    // this command returns.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    {
                        Application.Current.Shutdown();
                    }
                    return;
                }
                // M_IP_TIEN and M_IP_TIEN_NT are later passed to decimal.ToString as numeric
                // format strings: the first for amount columns, the second for the _nt columns.
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();                
                M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();                
                // The cast throws if the system variable is not a DateTime; the catch below then
                // logs it and no form opens.
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();

                // The caption comes from bar, and bar2 replaces it for any language code other
                // than "V"; the same rule sets the browse grid title.
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                
                if (StartupBase.M_LAN != "V")
                    _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // Blocks until the search form closes. On first load the browse grid opens from
                // inside this dialog through CallGridVouchers.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// yyyyMMdd strings set on first load and reused by F5 as the detail procedure's date
        /// parameters.
        /// </summary>
        private static string StartDate = string.Empty;
        private static string EndDate = string.Empty;
        private static string Conditions = string.Empty;
        public static string Conditions2 = string.Empty;
        public static string SortBy = string.Empty; // sort order kept by FrmF10 (read on open, saved on OK)
        /// <summary>
        /// 1 or 2 once a first load has run. It picks the Vbrowse1/Ebrowse1 or Vbrowse2/Ebrowse2
        /// layouts and is passed to the report manager.
        /// </summary>
        private static int KindStyleReport = -1; //Kh loc dc mau in nao. Default = -1
        /// <summary>
        /// On first load it builds the query, the report tables and the browse grid, then shows the
        /// grid modally. On later calls it re-executes the stored command and swaps the grid's
        /// data. Totals come from result table 0, whose first row must exist, and detail rows come
        /// from table 1. du_kh_yn 0 colours rows tagged fsort "1" and 1 selects the second layout
        /// segment. KindReport true gives layout/report style 1 and false gives 2. On the refresh
        /// path the date, filter and KindReport arguments are not read.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string tk_cn, string ten_tk, string ten_tk2, object StartDate, object EndDate,
            string filter, int du_kh_yn, bool KindReport)
        {
            DataSet ds;
            DataTable dt;
            DataTable dtTotal;
            try
            {
                // On the first load, StartDate and EndDate must box DateTime values, because both
                // the header row and the yyyyMMdd strings cast them directly.
                if (isFirstLoad)
                {
                    DataTable Info = new DataTable("tbInfo");
                    Info.Columns.Add("StartDateTime");
                    Info.Columns.Add("EndDateTime");
                    Info.Columns.Add("tk");                    
                    Info.Columns.Add("ten_tk");
                    Info.Columns.Add("ten_tk2");
                    // The header row shows dates as dd-MM-yyyy, while the stored procedure
                    // receives them as 8-digit yyyyMMdd strings.
                    Info.Rows.Add(new object[]{String.Format("{0:dd-MM-yyyy}",(DateTime)StartDate), String.Format("{0:dd-MM-yyyy}",(DateTime)EndDate),
                        tk_cn.Trim(), ten_tk.Trim(), ten_tk2.Trim() });

                    // Clearing first means a repeated first load cannot leave behind tables from a
                    // previous run, which would make Tables.Add throw on duplicate names.
                    DataSourceReport.Tables.Clear();
                    DataSourceReport.Tables.Add(Info);

                    StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    Conditions = filter;

                    cmd = new SqlCommand();
                    // store_proc holds pipe-separated procedure names. Segment 0 is the summary
                    // procedure used here, and segment 1 is the detail procedure used by F5.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Du_kh_yn,@Condition";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                    cmd.Parameters.Add("@Du_kh_yn", SqlDbType.Int).Value = du_kh_yn;
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    // The procedure must return at least two tables. Table 0 holds the totals and
                    // table 1 the rows shown in the grid.
                    ds = SysObj.ExcuteReader(cmd);
                    dt = ds.Tables[1];
                    dtTotal = ds.Tables[0];
                    dt.TableName = "tbDetail";
                    dtTotal.TableName = "tbTotal";

                    // The report gets copies of the tables, so the F7 column rewrite changes the
                    // report data without touching the rows bound to the grid.
                    DataSourceReport.Tables.Add(dt.Copy());
                    DataSourceReport.Tables.Add(dtTotal.Copy());

                    // Stored once here. Ctrl+R computes a new KindReport, but it reaches only the
                    // refresh path, which does not read it, so the layout chosen on first load
                    // stays.
                    KindStyleReport = KindReport == true ? 1 : 2;

                    // The column layout string comes from GetTableShow. With du_kh_yn 0 it is
                    // segment 0 of the Vbrowse/Ebrowse field, and with 1 it is segment 1.
                    oBrowse = new FormBrowse(SysObj, dt.DefaultView, GetTableShow(du_kh_yn,KindStyleReport));
                    // F7 preview. It builds a report manager from rep_file and the report style
                    // fixed on first load, then previews the whole DataSourceReport.
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(delegate(object s, System.EventArgs e)
                    {
                        SmReport.ReportManager rpt = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
                        // du_kh_yn is captured from the first load. In that mode the ma_vv, ten_vv
                        // and ten_vv2 values of each visible detail row are copied into ma_kh,
                        // ten_kh and ten_kh2 of the report table, so those columns must exist in
                        // the procedure's result.
                        if (du_kh_yn == 1)
                        {
                            for (int k = 0; k < DataSourceReport.Tables["tbDetail"].DefaultView.Count; k++)
                            {
                                DataSourceReport.Tables["tbDetail"].DefaultView[k]["ma_kh"] = DataSourceReport.Tables["tbDetail"].DefaultView[k]["ma_vv"];
                                DataSourceReport.Tables["tbDetail"].DefaultView[k]["ten_kh"] = DataSourceReport.Tables["tbDetail"].DefaultView[k]["ten_vv"];
                                DataSourceReport.Tables["tbDetail"].DefaultView[k]["ten_kh2"] = DataSourceReport.Tables["tbDetail"].DefaultView[k]["ten_vv2"];
                            }
                        }
                        rpt.Preview(DataSourceReport);
                    });
                    // F5 opens the detail grid for the active row. Ctrl+R re-runs the query in
                    // place.
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    
                    if (StartupBase.M_LAN != "V")
                        oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                }
                else
                {
                    // Both result tables are removed before adding the new ones, since
                    // DataSet.Tables.Add throws if the name is already present. tbInfo stays as it
                    // was on first load.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    if (DataSourceReport.Tables.Contains("tbTotal"))
                        DataSourceReport.Tables.Remove("tbTotal");

                    // Re-executes the command stored on first load, so the dates, du_kh_yn and
                    // filter sent here are those of the first load.
                    ds = SysObj.ExcuteReader(cmd);
                    dt = ds.Tables[1];
                    dtTotal = ds.Tables[0];
                    dt.TableName = "tbDetail";
                    dtTotal.TableName = "tbTotal";

                    DataSourceReport.Tables.Add(dt.Copy());
                    DataSourceReport.Tables.Add(dtTotal.Copy());

                    // The grid is rebound to the fresh table's view. The layout and the handlers
                    // hooked on first load stay attached.
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;

                    // Existing summary definitions are cleared and rebuilt so that the
                    // AddValueSummary call below does not stack a second set of footers on the
                    // previous ones.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();  
                }

                // Runs on both paths and is called with the column name and the value "1". The
                // rows involved are the group rows that SumFunction also filters with fsort "1".
                if(du_kh_yn == 0)
                    oBrowse.SetRowColorByTag("fsort", "1");

                // Pairs each footer field with a value from the first totals row. The two name
                // fields are copied as text, and each amount is converted to decimal and formatted
                // with M_IP_TIEN, or with M_IP_TIEN_NT for the _nt foreign-currency columns. A
                // DBNull amount makes Convert.ToDecimal throw, and the catch logs it.
                oBrowse.AddValueSummary(new string[] { "ten_vv","ten_vv2",
                    "no_dk", "co_dk", "ps_no", "ps_co", "no_ck", "co_ck", "no_dk_nt",
                    "co_dk_nt", "ps_no_nt", "ps_co_nt", "no_ck_nt", "co_ck_nt" }, new string[]{  dtTotal.Rows[0]["ten_vv"].ToString(), 
                        dtTotal.Rows[0]["ten_vv2"].ToString(),
                        Convert.ToDecimal(dtTotal.Rows[0]["no_dk"]).ToString(M_IP_TIEN), 
                        Convert.ToDecimal(dtTotal.Rows[0]["co_dk"]).ToString(M_IP_TIEN),
                        Convert.ToDecimal(dtTotal.Rows[0]["ps_no"]).ToString(M_IP_TIEN),
                        Convert.ToDecimal(dtTotal.Rows[0]["ps_co"]).ToString(M_IP_TIEN), 
                        Convert.ToDecimal(dtTotal.Rows[0]["no_ck"]).ToString(M_IP_TIEN),
                        Convert.ToDecimal(dtTotal.Rows[0]["co_ck"]).ToString(M_IP_TIEN),
                        Convert.ToDecimal(dtTotal.Rows[0]["no_dk_nt"]).ToString(M_IP_TIEN_NT), 
                        Convert.ToDecimal(dtTotal.Rows[0]["co_dk_nt"]).ToString(M_IP_TIEN_NT), 
                        Convert.ToDecimal(dtTotal.Rows[0]["ps_no_nt"]).ToString(M_IP_TIEN_NT), 
                        Convert.ToDecimal(dtTotal.Rows[0]["ps_co_nt"]).ToString(M_IP_TIEN_NT),
                        Convert.ToDecimal(dtTotal.Rows[0]["no_ck_nt"]).ToString(M_IP_TIEN_NT), 
                        Convert.ToDecimal(dtTotal.Rows[0]["co_ck_nt"]).ToString(M_IP_TIEN_NT)});

                // Only the first load shows the grid. A refresh runs while this dialog is already
                // open, so it only updates it.
                if (isFirstLoad)
                {                   
                    oBrowse.frmBrw.LanguageID = "ZCCOVVCD3Browse";
                    oBrowse.ShowDialog();
                    // Reached only after the browse grid closes. Closing the search form then ends
                    // the ShowDialog call in Run.
                    _frmSearch.Close();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Adds up a nullable decimal column. With nh_kh 1 it counts only rows whose fsort text is
        /// "1", and with any other value it counts all rows. Null cells are skipped by
        /// Enumerable.Sum, and the method returns 0 when the sum object is null.
        /// </summary>
        private static decimal SumFunction(DataTable datatable, string columnname, int nh_kh)
        {
            decimal result = 0;
            object value = null;
            // The filter compares fsort as a string against nh_kh's text, so here it matches "1".
            // fsort has to be a string column, or Field<string> throws.
            if (nh_kh == 1) // chi tiet du an
                value = datatable.AsEnumerable()
                .Where(b => b.Field<string>("fsort") == nh_kh.ToString())
                .Sum(x => x.Field<decimal?>(columnname));
            else // tong hop nhom du an
                value = datatable.AsEnumerable()
                .Sum(x => x.Field<decimal?>(columnname));
                
            if (value != null)
                result = Convert.ToDecimal(value);

            return result;
        }

        /// <summary>
        /// Ctrl+R refresh. It rebuilds the argument list from the search form's current controls
        /// and calls CallGridVouchers with isFirstLoad false.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            // A report-template combo value of "1" maps to KindReport false, which is style 2, and
            // any other value maps to style 1.
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                KindReport = false;

            string ten_kh = "", ten_kh2 = "";
            // The names fall back to empty strings when no row has been looked up in txtMaKH.
            if (_frmSearch.txtMaKH.RowResult != null)
            {
                ten_kh = _frmSearch.txtMaKH.RowResult["ten_kh"].ToString();
                ten_kh2 = _frmSearch.txtMaKH.RowResult["ten_kh2"].ToString();
            }
            // txtNhom becomes du_kh_yn. Convert.ToInt32 throws if its value is not numeric, and
            // this handler has no catch of its own.
            CallGridVouchers(false, _frmSearch.txtAccount.Text.Trim(), ten_kh, ten_kh2, _frmSearch.TxtStartDateTime.Value,
                _frmSearch.TxtEndDateTime.Value, _frmSearch.GetFilter(), Convert.ToInt32(_frmSearch.txtNhom.Value), KindReport);
        }

        /// <summary>
        /// Opens a modal grid of postings for the active summary row. It builds a detail filter
        /// from the row's keys and then adds footer rows for opening balance, period totals and
        /// closing balance.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens for an empty selection or for group-by and summary records,
                // because only DataRecord items carry a DataRowView with ma_vv, ma_kh and tk.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                    return;

                // This local hides the static Conditions2 and holds only the filter built from the
                // active row. The static field is still sent separately as @Condition below.
                string Conditions2 = string.Empty;
                // With txtNhom 1 the project code is a prefix match (trailing %). Otherwise the
                // LIKE has no wildcard and matches the exact code. Single quotes in the code are
                // doubled to fit the SQL literal.
                if(Convert.ToInt32(_frmSearch.txtNhom.Value) == 1)                    
                    Conditions2 = Conditions2 + "ma_vv LIKE '" + (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["ma_vv"].ToString().Trim().Replace("'", "''") + "%'";
                else
                    Conditions2 = Conditions2 + "ma_vv LIKE '" + (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["ma_vv"].ToString().Trim().Replace("'", "''") + "'";

                // Customer code and account are always prefix matches, so an empty ma_kh or tk
                // becomes '%' and matches everything.
                Conditions2 = Conditions2 + " AND ma_kh LIKE '" + (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["ma_kh"].ToString().Trim().Replace("'", "''") + "%'";
                Conditions2 = Conditions2 + " AND v_ct00.tk like '" + (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["tk"].ToString().Trim().Replace("'", "''") + "%'";
                SqlCommand cmd = new SqlCommand();
                // Segment 1 of store_proc names the detail procedure. A store_proc without a pipe
                // makes index 1 throw, and the catch below logs it.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate, @EndDate , @ConditionDetail , @Condition";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd.Parameters.Add("@ConditionDetail", SqlDbType.NVarChar).Value = Conditions2;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = StartUp.Conditions2;
                // The first result table is shown, with a layout from segment 2 of the
                // Vbrowse/Ebrowse field for the current report style.
                FormBrowse formResult = new FormBrowse(SysObj, SysObj.ExcuteReader(cmd).Tables[0].DefaultView
                    , GetTable4DetailShow(StartUp.KindStyleReport));
                // Esc closes just this detail window, leaving the summary grid open.
                formResult.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                formResult.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                // The window title is the row's ma_vv plus ten_vv for language "V", or plus
                // ten_vv2 for any other language.
                if (M_LAN.Trim().ToUpper().Equals("V"))
                    formResult.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chi tiết ps của dự án: "
                        + (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["ma_vv"].ToString().Trim() + " - "
                        + (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["ten_vv"].ToString().Trim());
                else
                    formResult.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Detail: "
                        + (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["ma_vv"].ToString().Trim() + " - "
                        + (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["ten_vv2"].ToString().Trim());

                // The opening-balance label picks debit when no_dk is above 0, otherwise credit
                // when co_dk is above 0, otherwise a neutral wording. For example, no_dk 0 and
                // co_dk 500 give the credit label.
                double no_dk = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["no_dk"].ToString());
                double co_dk = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["co_dk"].ToString());

                //Add footer
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = M_LAN == "V" ? no_dk > 0 ? "Số dư nợ đầu kỳ:" : co_dk > 0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:" : no_dk > 0 ? "Opening debit balance:" : co_dk > 0 ? "Opening credit balance:" : "Opening balance:",
                    Calculator = new JalroTra.ValueSummaryCalculator()
                });
                // Each amount footer shows the row's balance as fixed text in StringFormat,
                // formatted with the option's number format, and falls back to a formatted 0 when
                // the balance is not above 0. So a negative no_dk is shown as 0.
                SummaryDefinition summaryDefinition = new SummaryDefinition();
                summaryDefinition.SourceFieldName = "ps_no";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["no_dk"].ToString()) > 0)
                    summaryDefinition.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["no_dk"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    summaryDefinition.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                summaryDefinition.Calculator = new JalroTra.ValueSummaryCalculator();
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(summaryDefinition);

                SummaryDefinition sum3 = new SummaryDefinition();
                sum3.SourceFieldName = "ps_co";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["co_dk"].ToString()) > 0)
                    sum3.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["co_dk"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    sum3.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                sum3.Calculator = new JalroTra.ValueSummaryCalculator();
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sum3);

                // The foreign-currency opening balances use the _nt columns and the M_IP_TIEN_NT
                // format.
                SummaryDefinition sum4 = new SummaryDefinition();
                sum4.SourceFieldName = "ps_no_nt";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["no_dk_nt"].ToString()) > 0)
                    sum4.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["no_dk_nt"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    sum4.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                sum4.Calculator = new JalroTra.ValueSummaryCalculator();
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sum4);

                SummaryDefinition sum5 = new SummaryDefinition();
                sum5.SourceFieldName = "ps_co_nt";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["co_dk_nt"].ToString()) > 0)
                    sum5.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["co_dk_nt"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    sum5.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                sum5.Calculator = new JalroTra.ValueSummaryCalculator();
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sum5);
                
                //Total - footer
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:",
                    Calculator = new JalroTra.ValueSummaryCalculator()
                });
                               
                // Unlike the fixed balance footers, these are real sums over the detail rows,
                // wrapped in a composite format built from the option. For example, a format of
                // "N0" gives "{0:N0}".
                formResult.AddTotalSummary(new string[]{"ps_no", "ps_co"}
                                , "{0:"+ SysObj.GetOption("M_IP_TIEN").ToString() +"}"
                                ,SummaryCalculator.Sum);

                formResult.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }
                                , "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}"
                                , SummaryCalculator.Sum);

                // The closing label and amounts use the same debit/credit/neutral choice and the
                // same positive-only display, applied to no_ck/co_ck and their _nt versions.
                double no_ck = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["no_ck"].ToString());
                double co_ck = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["co_ck"].ToString());
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = M_LAN == "V" ? no_ck > 0 ? "Số dư nợ cuối kỳ:" : co_ck > 0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:" : no_ck > 0 ? "Closing debit balance:" : co_ck > 0 ? "Closing credit balance:" : "Closing balance:",
                    Calculator = new JalroTra.ValueSummaryCalculator()
                });

                SummaryDefinition sum = new SummaryDefinition();
                sum.SourceFieldName = "ps_no";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["no_ck"].ToString()) > 0)
                    sum.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["no_ck"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    sum.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                sum.Calculator = new JalroTra.ValueSummaryCalculator();
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sum);

                SummaryDefinition sum2 = new SummaryDefinition();
                sum2.SourceFieldName = "ps_co";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["co_ck"].ToString()) > 0)
                    sum2.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["co_ck"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    sum2.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                sum2.Calculator = new JalroTra.ValueSummaryCalculator();
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sum2);

                SummaryDefinition sum6 = new SummaryDefinition();
                sum6.SourceFieldName = "ps_no_nt";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["no_ck_nt"].ToString()) > 0)
                    sum6.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["no_ck_nt"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    sum6.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                sum6.Calculator = new JalroTra.ValueSummaryCalculator();
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sum6);

                SummaryDefinition sum7 = new SummaryDefinition();
                sum7.SourceFieldName = "ps_co_nt";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["co_ck_nt"].ToString()) > 0)
                    sum7.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["co_ck_nt"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    sum7.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                sum7.Calculator = new JalroTra.ValueSummaryCalculator();
                formResult.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sum7);
                
                // The language id differs from the summary grid's, which keeps the two windows'
                // settings apart; the call then blocks until Esc or close.
                formResult.frmBrw.LanguageID = "ZCCOVVCD3Detail";
                formResult.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Esc handler shared by detail windows. The sender is the FormBrowse that raised it.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }

        /// <summary>
        /// Returns the summary-grid layout string. The language option picks the V or E field and
        /// KindReport picks field 1 or 2, and the text is split on '|'. For example, "a|b|c"
        /// returns "a" for du_kh_yn 0 and "b" for 1. The result stays empty when there are fewer
        /// than two segments or when du_kh_yn or KindReport has another value.
        /// </summary>
        public static String GetTableShow(int du_kh_yn, int KindReport)
        {
            String show = String.Empty;
            // The language is read from SysObj's M_LAN option, upper-cased. Any code other than
            // "V" gets the English-side Ebrowse fields.
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] separatingChars1 = { "|" };
                            String[] str = CommandInfo["Vbrowse1"].ToString().Split(separatingChars1, StringSplitOptions.None);
                            // Needs at least two segments, so a field holding a single layout with
                            // no pipe gives an empty layout.
                            if (str.Length > 1)
                            {
                                if (du_kh_yn == 0) // theo nhom vv
                                    show = str[0];
                                else if (du_kh_yn == 1) // theo vv
                                    show = str[1];
                            }
                            break;
                        case 2:
                            string[] separatingChars2 = { "|" };
                            String[] str2 = CommandInfo["Vbrowse2"].ToString().Split(separatingChars2, StringSplitOptions.None);
                            if (str2.Length > 1)
                            {
                                if (du_kh_yn == 0) // theo nhom vv
                                    show = str2[0];
                                else if (du_kh_yn == 1) // theo vv
                                    show = str2[1];
                            }
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] separatingChars3 = { "|" };
                            String[] str3 = CommandInfo["Ebrowse1"].ToString().Split(separatingChars3, StringSplitOptions.None);
                            if (str3.Length > 1)
                            {
                                if (du_kh_yn == 0) // theo nhom vv
                                    show = str3[0];
                                else if (du_kh_yn == 1) // theo vv
                                    show = str3[1];
                            }
                            break;
                        case 2:
                            string[] separatingChars4 = { "|" };
                            String[] str4 = CommandInfo["Ebrowse2"].ToString().Split(separatingChars4, StringSplitOptions.None);
                            if (str4.Length > 1)
                            {
                                if (du_kh_yn == 0) // theo nhom vv
                                    show = str4[0];
                                else if (du_kh_yn == 1) // theo vv
                                    show = str4[1];
                            }
                            break;
                    }
                    break;
            }

            return show;
        }

        /// <summary>
        /// Returns the detail-grid layout, which is the third '|' segment of the same field
        /// GetTableShow uses. For example, "a|b|c" gives "c". It returns empty when there are fewer
        /// than three segments or when KindReport is not 1 or 2, such as the initial -1.
        /// </summary>
        public static String GetTable4DetailShow(int KindReport)
        {
            String show = String.Empty;
            // Unlike GetTableShow, this reads the base-class M_LAN property rather than the SysObj
            // option.
            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] separatingChars1 = { "|" };
                            String[] str = CommandInfo["Vbrowse1"].ToString().Split(separatingChars1, StringSplitOptions.None);
                            if (str.Length > 2)
                                show = str[2];

                            break;
                        case 2:
                            string[] separatingChars2 = { "|" };
                            String[] str2 = CommandInfo["Vbrowse2"].ToString().Split(separatingChars2, StringSplitOptions.None);
                            if (str2.Length > 2)
                                show = str2[2];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] separatingChars3 = { "|" };
                            String[] str3 = CommandInfo["Ebrowse1"].ToString().Split(separatingChars3, StringSplitOptions.None);
                            if (str3.Length > 2)
                                show = str3[2];
                            break;
                        case 2:
                            string[] separatingChars4 = { "|" };
                            String[] str4 = CommandInfo["Ebrowse2"].ToString().Split(separatingChars4, StringSplitOptions.None);
                            if (str4.Length > 2)
                                show = str4[2];
                            break;
                    }
                    break;

            }
            return show;
        }
    }
}
