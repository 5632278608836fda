/*
 * Runs a report: a search dialog collects the report inputs, the first stored procedure named in
 * the command row fills a browse grid with column totals, and a DataSet is kept for printing. Run
 * loads the command row and opens FrmLoc, and CallGridVouchers with isFirstLoad true builds the
 * grid and hooks up the F5, F7 and CTRL_R handlers. CTRL_R calls CallGridVouchers again with
 * isFirstLoad false to reload the data in place, and F5 runs the second procedure for the active
 * row in a nested grid. Static fields carry state between these calls: the command row, the built
 * SqlCommand, nh_kh, the dates, the filter, the report kind, the grid and the report DataSet. Run
 * must set CommandInfo before any grid call, and a first-load call must come before any refresh,
 * because only the first-load call creates cmd and oBrowse.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Data.SqlClient;
using System.Windows;
using System.Collections.Generic;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;


namespace COTDCD2
{
    /// <summary>
    /// Holds every piece of report state in static fields, so one report runs per process at a
    /// time.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// The search dialog. CTRL_R reads its current values, and it is closed once the first
        /// browse dialog returns.
        /// </summary>
        private static FrmLoc _frmSearch;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Command row read in Run. Columns used later are bar, bar2, store_proc (split on '|'),
        /// rep_file and the Vbrowse/Ebrowse layout keys.
        /// </summary>
        static DataRow CommandInfo;
        public static String M_ma_nt0;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Built only on the first load. A refresh runs this same command again, with the parameter
        /// values set then.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Copy of du_kh_yn from the first load. A value of 1 limits the totals to rows whose fsort
        /// is "1", colours those rows, and hides them from the printed report.
        /// </summary>
        private static int nh_kh;
        /// <summary>
        /// Report data, with tables tbInfo, tbDetail and tbTotal. tbInfo is added only on the first
        /// load, while a refresh replaces tbDetail and tbTotal.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// StartDate and EndDate hold yyyyMMdd text or an empty string. Conditions holds the
        /// first-load filter. F5 reuses all three for the detail procedure.
        /// </summary>
        static string StartDate = string.Empty;
        static string EndDate = string.Empty;
        static string Conditions = string.Empty;
        /// <summary>
        /// Stays -1 until the first load. It then becomes 1 when KindReport is true and zero rows
        /// are filtered out, or 2 when it is false. It picks the Vbrowse1/Ebrowse1 or
        /// Vbrowse2/Ebrowse2 layout key.
        /// </summary>
        static int KindStyleReport = -1;

        /// <summary>
        /// Entry point. It loads the command row for the menu, reads two options and shows the
        /// search dialog modally.
        /// </summary>
        public override void Run()
        {
            Namespace = "COTDCD2";
            try
            {
                // Looks up the command row by SysObj and Menu_Id. Every later step depends on it.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    // If no command row is found, the user is told and the application shuts down,
                    // unless it is hosted inside ZalnoVel, where it only returns.
                    ExMessageBox.Show(3810, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }

                // The direct cast throws if M_NGAY_KY1 is not a boxed DateTime. That exception is
                // caught and logged below.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                // The window title uses bar when M_LAN is "V" and bar2 otherwise. The same rule is
                // applied to the browse title later.
                if (M_LAN != "V")
                    _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                // Blocks until the dialog closes. The first-load branch of CallGridVouchers closes
                // it after the browse dialog returns.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so Run simply returns.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// With isFirstLoad true, it runs the summary procedure, builds and shows the browse grid,
        /// and wires its keys. With false, it reruns the stored command and rebinds the existing
        /// grid. Both paths recompute twelve totals, put them on the grid and store them in
        /// tbTotal. The first-load call does not return until the browse dialog closes.
        /// </summary>
        public static void CallGridVouchers(Boolean isFirstLoad, string tk_cn, string ten_tk, string ten_tk2, object StartDate, object EndDate, string filter, string advfilter, int du_kh_yn, Boolean KindReport)
        {
            try
            {
                // One-row table of twelve decimal totals. Its column order must match the order of
                // the values in the Rows.Add call near the end.
                var tbTotal = new DataTable("tbTotal");
                tbTotal.Columns.Add("oSumPSNoNtDK", Type.GetType("System.Decimal"));
                tbTotal.Columns.Add("oSumPSCoNtDK", Type.GetType("System.Decimal"));
                tbTotal.Columns.Add("oSumPSNoDK", Type.GetType("System.Decimal"));
                tbTotal.Columns.Add("oSumPSCoDK", Type.GetType("System.Decimal"));

                tbTotal.Columns.Add("oSumPSNoNt", Type.GetType("System.Decimal"));
                tbTotal.Columns.Add("oSumPSCoNt", Type.GetType("System.Decimal"));
                tbTotal.Columns.Add("oSumPSNo", Type.GetType("System.Decimal"));
                tbTotal.Columns.Add("oSumPSCo", Type.GetType("System.Decimal"));

                tbTotal.Columns.Add("oSumPSNoNtCK", Type.GetType("System.Decimal"));
                tbTotal.Columns.Add("oSumPSCoNtCK", Type.GetType("System.Decimal"));
                tbTotal.Columns.Add("oSumPSNoCK", Type.GetType("System.Decimal"));
                tbTotal.Columns.Add("oSumPSCoCK", Type.GetType("System.Decimal"));
                DataTable tbDetail;
                if (isFirstLoad)
                {
                    var tbInfo = new DataTable("tbInfo");
                    tbInfo.Columns.Add("StartDateTime");
                    tbInfo.Columns.Add("EndDateTime");
                    tbInfo.Columns.Add("tk");
                    tbInfo.Columns.Add("ten_tk");
                    tbInfo.Columns.Add("ten_tk2");
                    // Passes the dates through String.Format with dd-MM-yyyy. The pattern applies
                    // only if the objects are formattable, such as DateTime, and a plain string is
                    // written unchanged.
                    tbInfo.Rows.Add(String.Format("{0:dd-MM-yyyy}", StartDate), String.Format("{0:dd-MM-yyyy}", EndDate), tk_cn, ten_tk, ten_tk2);
                    DataSourceReport.Tables.Add(tbInfo);

                    // Two steps. An empty value stays empty, and any other value is formatted as
                    // yyyyMMdd. A null object throws here on ToString and ends in the catch block.
                    StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : StartDate.ToString();
                    StartUp.StartDate = StartUp.StartDate != "" ? String.Format("{0:yyyyMMdd}", StartDate) : "";
                    StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : EndDate.ToString();
                    StartUp.EndDate = StartUp.EndDate != "" ? String.Format("{0:yyyyMMdd}", EndDate) : "";
                    StartUp.Conditions = filter;
                    nh_kh = du_kh_yn;

                    cmd = new SqlCommand();
                    // The procedure name is the text before the first '|' in store_proc. The
                    // dates, du_kh_yn, filter and advfilter are passed as typed parameters.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Du_kh_yn,@Condition,@Advfilter";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                    cmd.Parameters.Add("@Du_kh_yn", SqlDbType.Int).Value = du_kh_yn;
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@Advfilter", SqlDbType.NVarChar).Value = advfilter;

                    // With KindReport false, all returned rows are shown. With true, only rows
                    // that have a nonzero value in at least one of the six columns are kept.
                    if (!KindReport)
                        tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    else
                    {
                        var tbTemp = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                        // ToTable below copies only the rows that pass this filter into a new
                        // table. The grid and the totals therefore never see the filtered-out
                        // rows.
                        tbTemp.DefaultView.RowFilter = @"	no_dk <> 0 OR co_dk <> 0 OR ps_no <> 0 OR ps_co <> 0 OR no_ck <> 0 OR co_ck <> 0";
                        tbDetail = tbTemp.DefaultView.ToTable();
                    }

                    // The name tbDetail is what the report, the refresh branch and F7 look up. The
                    // DataSet gets a copy, so filters set on it in F7 do not touch the grid's
                    // table.
                    tbDetail.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(tbDetail.Copy());

                    StartUp.KindStyleReport = KindReport ? 1 : 2; 

                    // The grid is bound to the detail view. Its column layout string comes from
                    // GetTableShow for the current language and report kind.
                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, GetTableShow(du_kh_yn, KindStyleReport));

                    // F7 prints the report. The ReportManager gets rep_file, the report kind, and
                    // du_kh_yn as text, as captured by this first-load call.
                    oBrowse.F7 += delegate
                    {

                        int du_kh_yn0 = du_kh_yn;
                        var frmReport = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), StartUp.KindStyleReport, du_kh_yn0.ToString());
                        // When nh_kh is 1, rows whose fsort is "1" are excluded while the copy is
                        // made. The filter is cleared right after the copy, so later copies start
                        // unfiltered.
                        if (nh_kh == 1)
                            DataSourceReport.Tables["tbDetail"].DefaultView.RowFilter = "fsort not like '1'";
                        SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
                        DataSourceReport.Tables["tbDetail"].DefaultView.RowFilter = "";
                        frmReport.Preview(DataSourceReport);
                    };
                    // F5 opens the detail for the active row, and CTRL_R reloads the data.
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                    if (M_LAN != "V")
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                }
                else
                {
                    // Removes the old tables before new ones with the same names are added.
                    // DataSet.Tables.Add throws on a duplicate table name.
                    if (DataSourceReport.Tables.Contains("tbTotal"))
                        DataSourceReport.Tables.Remove("tbTotal");
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    // Reuses the command built on the first load.
                    tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    // The filter follows KindStyleReport from the first load, not the KindReport
                    // argument of this call.
                    if (StartUp.KindStyleReport == 1)
                    {
                        tbDetail.DefaultView.RowFilter = @"no_dk <> 0 OR co_dk <> 0 OR ps_no <> 0 OR ps_co <> 0 OR no_ck <> 0 OR co_ck <> 0";
                        tbDetail = tbDetail.DefaultView.ToTable();
                    }

                    tbDetail.TableName = "tbDetail";
                    oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
                    DataSourceReport.Tables.Add(tbDetail.Copy());

                    // Clears the old summary rows so the AddValueSummary calls below do not stack
                    // new ones on top of them.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    
                }

                // Totals come from tbDetail after filtering. With nh_kh set to 1, only rows whose
                // fsort is "1" count.
                var oSumPSNoNtDK = SumFunction(tbDetail, "no_dk_nt", nh_kh);
                var oSumPSCoNtDK = SumFunction(tbDetail, "co_dk_nt", nh_kh);
                var oSumPSNoDK = SumFunction(tbDetail, "no_dk", nh_kh);
                var oSumPSCoDK = SumFunction(tbDetail, "co_dk", nh_kh);

                var oSumPSNoNt = SumFunction(tbDetail, "ps_no_nt", nh_kh);
                var oSumPSCoNt = SumFunction(tbDetail, "ps_co_nt", nh_kh);
                var oSumPSNo = SumFunction(tbDetail, "ps_no", nh_kh);
                var oSumPSCo = SumFunction(tbDetail, "ps_co", nh_kh);

                var oSumPSNoNtCK = SumFunction(tbDetail, "no_ck_nt", nh_kh);
                var oSumPSCoNtCK = SumFunction(tbDetail, "co_ck_nt", nh_kh);
                var oSumPSNoCK = SumFunction(tbDetail, "no_ck", nh_kh);
                var oSumPSCoCK = SumFunction(tbDetail, "co_ck", nh_kh);
                // When nh_kh is 1, the rows tagged "1" in fsort are coloured, the same rows that
                // make up the grid totals.
                if (nh_kh == 1)
                    oBrowse.SetRowColorByTag("fsort", "1");

                // Columns ending in _nt are formatted with the M_IP_TIEN_NT option and the others
                // with M_IP_TIEN. For example, with "#,##0" and a comma group separator, a total
                // of 1234.5 shows as "1,235".
                oBrowse.AddValueSummary(new[] { "no_dk_nt", "co_dk_nt", "ps_no_nt", "ps_co_nt", "no_ck_nt", "co_ck_nt" }, new[] { String.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", oSumPSNoNtDK), String.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", oSumPSCoNtDK), String.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", oSumPSNoNt), String.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", oSumPSCoNt), String.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", oSumPSNoNtCK), String.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", oSumPSCoNtCK) });
                oBrowse.AddValueSummary(new[] { "no_dk", "co_dk", "ps_no", "ps_co", "no_ck", "co_ck" }, new[] { String.Format("{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", oSumPSNoDK), String.Format("{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", oSumPSCoDK), String.Format("{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", oSumPSNo), String.Format("{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", oSumPSCo), String.Format("{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", oSumPSNoCK), String.Format("{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", oSumPSCoCK) });

                // The values are added in the same order as the columns declared at the top.
                tbTotal.Rows.Add(oSumPSNoNtDK, oSumPSCoNtDK, oSumPSNoDK, oSumPSCoDK, oSumPSNoNt, oSumPSCoNt, oSumPSNo, oSumPSCo, oSumPSNoNtCK, oSumPSCoNtCK, oSumPSNoCK, oSumPSCoCK);
                // tbTotal is added on every call. On a refresh, the old table has already been
                // removed above.
                DataSourceReport.Tables.Add(tbTotal);

                // Only the first load shows the dialog. After it closes, the search form is
                // closed, which lets Run's ShowDialog return.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COTDCD2Browse";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a query error or a missing column, is logged. A partly
                // built grid or DataSet may remain.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Sums a nullable decimal column. Null cells are skipped, and an empty set gives 0. For
        /// example, rows with fsort "1" worth 100 and fsort "2" worth 40 give 100 when nh_kh is 1
        /// and 140 otherwise. It throws if the column is not decimal or if fsort is missing when
        /// nh_kh is 1.
        /// </summary>
        static Decimal SumFunction(DataTable datatable, string columnname, int nh_kh)
        {
            Decimal result = 0;
            object sum = null;

            if (nh_kh == 1)
                sum = datatable.AsEnumerable().Where(b => b.Field<string>("fsort") == nh_kh.ToString()).Sum(x => x.Field<decimal?>(columnname));
            else
                sum = datatable.AsEnumerable().Sum(x => x.Field<decimal?>(columnname));
            if (sum != null) result = Convert.ToDecimal(sum);

            return result;
        }

        /// <summary>
        /// Reads the search form's current values and reloads the grid. When cbMauBaoCao2 is "1",
        /// kindreport is false.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindreport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                kindreport = false;
            CallGridVouchers(false, _frmSearch.txtAccount.Text.Trim(), _frmSearch.lblNameAccount.Text, _frmSearch.txtAccount.RowResult["ten_tk2"].ToString(), _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.GetFilter(), _frmSearch.GetAdvFilter(), Convert.ToInt32(_frmSearch.txtNhom.Value), kindreport);
        }
        /// <summary>
        /// Runs the detail procedure for the active summary row. It shows the result in a modal
        /// grid with opening, period and closing summary lines.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Does nothing unless a data record is active, so summary or header rows cannot
                // open a detail.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;
                String DetailCondition = String.Empty;

                // Builds a text condition with single quotes doubled. For example, a ma_td of O'B
                // becomes ma_td LIKE 'O''B'.
                DetailCondition = @"ma_td LIKE '" + (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_td"].ToString().Replace("'", "''") + @"'";

                // Rows whose fsort is "1" are matched on ma_td alone. Other rows must also match
                // ma_kh.
                if (!(oBrowse.ActiveRecord.DataItem as DataRowView)["fsort"].ToString().Trim().Equals("1"))
                {
                    DetailCondition += " AND ma_kh LIKE '" + (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_kh"].ToString().Trim().Replace("'", "''") + "'";
                }

                SqlCommand cmd2 = new SqlCommand();
                // The detail procedure is the second '|' segment of store_proc. If store_proc has
                // no '|', indexing [1] throws, and the exception is caught and logged.
                cmd2.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate, @EndDate , @ConditionDetail , @Condition";
                // Uses the dates and filter saved on the first load, not the search form's current
                // values.
                cmd2.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd2.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd2.Parameters.Add("@ConditionDetail", SqlDbType.NVarChar).Value = DetailCondition;
                cmd2.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Conditions;

                // The layout string is the third '|' segment of the Vbrowse/Ebrowse key for the
                // current report kind.
                FormBrowse oBrowse7 = new FormBrowse(SysObj
                    , SysObj.ExcuteReader(cmd2).Tables[0].DefaultView
                    , GetTable4DetailShow(KindStyleReport));
                // Esc closes only this detail window.
                oBrowse7.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse7.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // Uses ten_td in the title when M_LAN is "V" and ten_td2 otherwise.
                if (M_LAN.Trim().ToUpper().Equals("V"))
                    oBrowse7.frmBrw.Title = SysFunc.Cat_Dau("Chi tiet phat sinh cua truong tu do: " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_td"].ToString().Trim() + " - " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ten_td"].ToString().Trim());
                else
                    oBrowse7.frmBrw.Title = SysFunc.Cat_Dau("Detail: " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ma_td"].ToString().Trim() + " - " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ten_td2"].ToString().Trim());

                var no_dk = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_dk"].ToString());
                var co_dk = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_dk"].ToString());

                #region summary phat sinh no
                // Label for the opening line, placed in dien_giai. A positive no_dk takes
                // precedence over co_dk, and if neither is positive a neutral label is used.
                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                    new SummaryDefinition()
                    {
                        SourceFieldName = "dien_giai",
                        StringFormat = M_LAN == "V" ? (no_dk > 0.0 ? "Số dư nợ đầu kỳ:" : (co_dk > 0.0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:")) : (no_dk > 0.0 ? "Opening debit balance:" : (co_dk > 0.0 ? "Opening credit balance:" : "Opening balance:")),
                        Calculator = new ValueSummaryCalculator()
                    });

                // Shows the row's no_dk under ps_no as fixed text, already formatted with
                // M_IP_TIEN. A zero or negative no_dk shows 0 in that format instead.
                var ps_no_dk = new SummaryDefinition();
                ps_no_dk.SourceFieldName = "ps_no";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_dk"].ToString()) > 0.0)
                    ps_no_dk.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_dk"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    ps_no_dk.StringFormat = 0.ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                ps_no_dk.Calculator = new ValueSummaryCalculator();
                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(ps_no_dk);

                // Same pattern as above: co_dk appears under ps_co.
                var ps_co_dk = new SummaryDefinition();
                ps_co_dk.SourceFieldName = "ps_co";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_dk"].ToString()) > 0.0)
                    ps_co_dk.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_dk"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    ps_co_dk.StringFormat = 0.ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                ps_co_dk.Calculator = new ValueSummaryCalculator();
                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(ps_co_dk);

                // The no_dk_nt and co_dk_nt values appear under the _nt columns, formatted with
                // M_IP_TIEN_NT.
                var ps_no_nt_dk = new SummaryDefinition();
                ps_no_nt_dk.SourceFieldName = "ps_no_nt";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_dk_nt"].ToString()) > 0.0)
                    ps_no_nt_dk.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_dk_nt"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    ps_no_nt_dk.StringFormat = 0.ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                ps_no_nt_dk.Calculator = new ValueSummaryCalculator();
                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(ps_no_nt_dk);

                var ps_co_nt_dk = new SummaryDefinition();
                ps_co_nt_dk.SourceFieldName = "ps_co_nt";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_dk_nt"].ToString()) > 0.0)
                    ps_co_nt_dk.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_dk_nt"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    ps_co_nt_dk.StringFormat = 0.ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                ps_co_nt_dk.Calculator = new ValueSummaryCalculator();
                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(ps_co_nt_dk);

                // Label for the period total line. Its sums come from the AddTotalSummary calls
                // below.
                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                    new SummaryDefinition()
                    {
                        SourceFieldName = "dien_giai",
                        StringFormat = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:",
                        Calculator = new ValueSummaryCalculator()
                    });
              
                // Sums the detail rows: ps_no and ps_co with the M_IP_TIEN format, and the _nt
                // pair with M_IP_TIEN_NT.
                oBrowse7.AddTotalSummary(new[] { "ps_no", "ps_co" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                oBrowse7.AddTotalSummary(new[] { "ps_no_nt", "ps_co_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
                #endregion

                #region summary ton cuoi
                // The closing line repeats the opening logic with the _ck columns of the active
                // row.
                var no_ck = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_ck"].ToString());
                var co_ck = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_ck"].ToString());

                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(
                   new SummaryDefinition()
                   {
                       SourceFieldName = "dien_giai",
                       StringFormat = M_LAN == "V" ? (no_ck > 0.0 ? "Số dư nợ cuối kỳ:" : (co_ck > 0.0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:")) : (no_ck > 0.0 ? "Closing debit balance:" : (co_ck > 0.0 ? "Closing credit balance:" : "Closing balance:")),
                       Calculator = new ValueSummaryCalculator()
                   });

                // Same rules as the opening amounts. A value above zero is shown formatted, and
                // anything else shows 0.
                var ps_no_ck = new SummaryDefinition();
                ps_no_ck.SourceFieldName = "ps_no";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_ck"].ToString()) > 0.0)
                    ps_no_ck.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_ck"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    ps_no_ck.StringFormat = 0.ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                ps_no_ck.Calculator = new ValueSummaryCalculator();
                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(ps_no_ck);

                var ps_co_ck = new SummaryDefinition();
                ps_co_ck.SourceFieldName = "ps_co";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_ck"].ToString()) > 0.0)
                    ps_co_ck.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_ck"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    ps_co_ck.StringFormat = 0.ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                ps_co_ck.Calculator = new ValueSummaryCalculator();
                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(ps_co_ck);

                var ps_no_nt_ck = new SummaryDefinition();
                ps_no_nt_ck.SourceFieldName = "ps_no_nt";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_ck_nt"].ToString()) > 0.0)
                    ps_no_nt_ck.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["no_ck_nt"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    ps_no_nt_ck.StringFormat = 0.ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                ps_no_nt_ck.Calculator = new ValueSummaryCalculator();
                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(ps_no_nt_ck);

                var ps_co_nt_ck = new SummaryDefinition();
                ps_co_nt_ck.SourceFieldName = "ps_co_nt";
                if (Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_ck_nt"].ToString()) > 0.0)
                    ps_co_nt_ck.StringFormat = Convert.ToDouble((oBrowse.ActiveRecord.DataItem as DataRowView)["co_ck_nt"].ToString()).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    ps_co_nt_ck.StringFormat = 0.ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                ps_co_nt_ck.Calculator = new ValueSummaryCalculator();
                oBrowse7.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(ps_co_nt_ck);
                #endregion
                // Shows the detail modally on top of the main browse grid.
                oBrowse7.frmBrw.LanguageID = "COTDCD2Detail";
                oBrowse7.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Closes the window of the FormBrowse that raised Esc.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((sender as FormBrowse).frmBrw as Window).Close();
        }

        /// <summary>
        /// Picks the grid layout string. The key is Vbrowse or Ebrowse plus the kind; for example,
        /// language "V" and kind 2 read Vbrowse2. Its '|' parts are chosen by du_kh_yn: 0 takes
        /// part 0 and 1 takes part 1.
        /// </summary>
        public static string GetTableShow(int du_kh_yn, int KindReport)
        {
            string result = string.Empty;
            string lan = SysObj.GetOption("M_LAN").ToString().ToUpper();

            // Any other kind, including -1 before the first load, gives an empty string. So does a
            // value with fewer than two parts, or a du_kh_yn other than 0 or 1.
            if (KindReport == 1 || KindReport == 2)
            {
                string key = (lan == "V" ? "Vbrowse" : "Ebrowse") + KindReport;
                string[] parts = CommandInfo[key].ToString().Split('|');
                if (parts.Length > 1)
                {
                    if (du_kh_yn == 0)
                        result = parts[0];
                    else if (du_kh_yn == 1)
                        result = parts[1];
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the third '|' part of the same layout key, for the detail grid. An unknown kind
        /// or fewer than three parts gives an empty string.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport)
        {
            string result = string.Empty;
            // Reads the language from the M_LAN field, while GetTableShow reads the M_LAN option.
            string lan = M_LAN.ToUpper();

            if (KindReport == 1 || KindReport == 2)
            {
                string key = (lan == "V" ? "Vbrowse" : "Ebrowse") + KindReport;
                string[] parts = CommandInfo[key].ToString().Split('|');
                if (parts.Length > 2)
                    result = parts[2];
            }

            return result;
        }
    }
}
