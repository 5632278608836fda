/*
 * Shows a grid of amounts for one account against its counterpart accounts over a date range. The
 * grid is followed by summary rows for the opening balance, the period totals and the closing
 * balance. CallGridVouchers with isFirstLoad true runs the detail and balance procedures, builds
 * the grid window, wires the key handlers and opens it modally. Ctrl+R calls it again with
 * isFirstLoad false, using the filter saved in Tt_loc and the SqlCommand objects from the first
 * call, so a first load must come before any reload. F5 on a data row runs a third procedure and
 * shows a modal drill-down for that counterpart account. The four result tables are kept in
 * DataSourceReport under fixed names that reloads replace.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Linq;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;
using JalroTra;
using Infragistics.Windows.DataPresenter;



namespace GLTH1T
{
    /// <summary>
    /// Holds the state shared by the first load, Ctrl+R reloads and F5 drill-downs: account, unit
    /// code, report kind and dates. CallGridVouchers sets these fields and the key handlers read
    /// them back.
    /// </summary>
    class GLTH1TF5
    {
        /// <summary>
        /// The main grid window, created only in the first-load branch. The reload branch and the
        /// F5 handler dereference it, so both depend on an earlier first load.
        /// </summary>
        FormBrowse oBrowseF5;
        private DataRow CommandInfo;
        /// <summary>
        /// Holds tables named tbInfo, tbDetail, tbSum and tbTotalBalance. Reloads remove tables by
        /// name before re-adding them, because adding a second table with an existing name throws.
        /// </summary>
        private DataSet DataSourceReport = new DataSet();
        private string Tk = string.Empty;
        private string Tk_du = string.Empty;
        /// <summary>
        /// Stored as yyyyMMdd strings, or empty when the caller's date object converts to an empty
        /// string. They are sent to every procedure as VarChar parameters.
        /// </summary>
        private string StartDate = string.Empty;
        private string EndDate = string.Empty;
        private string Ma_dvcs = string.Empty;
        /// <summary>
        /// Set to 1 when the caller's KindReport flag is true and 2 when it is false. It picks the
        /// browse1 or browse2 configuration entry and is passed to ReportManager; it is -1 before
        /// any call.
        /// </summary>
        private int KindStyleReport = -1;
        /// <summary>
        /// Built in the first-load branch and reused by reloads, which only reset the parameter
        /// values; cmdDuDC, the balance query, is reused the same way.
        /// </summary>
        private SqlCommand cmd;
        private SqlCommand cmdDuDC;
        /// <summary>
        /// Filter of the last first load, replayed by Ctrl+R. get_TT is called only in the
        /// first-load branch, so reloads always repeat that same filter.
        /// </summary>
        Frm_loc_GLTH1T Tt_loc = new Frm_loc_GLTH1T();
        /// <summary>
        /// Plain holder for the arguments of a first-load call, so oBrowse_CTRL_R can repeat the
        /// call with the same values.
        /// </summary>
        class Frm_loc_GLTH1T
        {
            public string _tk;
            public string _ten_tk;
            public string _ten_tk2;
            public object _startdate, _enddate;
            public string _ma_dvcs;
            public bool _loai_bc;
            public void get_TT(string tk, string ten_tk, string ten_tk2, object startdate, object enddate, string ma_dvcs, bool loai_bc)
            {
                _tk = tk;
                _ten_tk = ten_tk;
                _ten_tk2 = ten_tk2;
                _startdate = startdate;
                _enddate = enddate;
                _ma_dvcs = ma_dvcs;
                _loai_bc = loai_bc;
            }
        }
        /// <summary>
        /// method load report data lần đầu khi ấn phím tắt
        /// </summary>
        /// <param name="isFirstLoad">Bool</param>
        /// <param name="tk_cn">string</param>
        /// <param name="_StartDate">object</param>
        /// <param name="_EndDate">object</param>
        /// <param name="ma_dvcs">string</param>
        public void CallGridVouchers(bool isFirstLoad, string tk_cn, string ten_tk, string ten_tk2, object _StartDate, object _EndDate, string ma_dvcs, bool KindReport)
        {
            // Any exception, such as a failed DateTime cast or a missing result table, goes to
            // ErrorLog.CatchMessage and skips the rest of the method, which can leave the grid
            // partly updated.
            try
            {
                // Boxed as object so the string.Format calls below apply the option-supplied
                // number pattern to them.
                object ps_co = 0, ps_no = 0, ps_co_nt = 0, ps_no_nt = 0;
                DataTable tbDetail, tbSum, tbduDC;
                Tk = tk_cn;
                Ma_dvcs = ma_dvcs;
                // A non-empty date argument must be a boxed DateTime or the cast throws. The
                // yyyyMMdd pattern gives eight digits with the year first.
                StartDate = string.IsNullOrEmpty(_StartDate.ToString())?"": string.Format("{0:yyyyMMdd}", (DateTime)_StartDate);
                EndDate = string.IsNullOrEmpty(_EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_EndDate);
                KindStyleReport = KindReport ? 1 : 2;
                // Resolved once here and used both to create the grid and to rebuild its field
                // layout on reload.
                string tablename = this.GetTableShow(KindStyleReport);
                if (isFirstLoad)
                {
                    // If an earlier first load left tables here, all four are removed by name so
                    // that the same names can be added again below.
                    if (DataSourceReport.Tables.Count != 0)
                    {
                        DataSourceReport.Tables.Remove("tbInfo");
                        DataSourceReport.Tables.Remove("tbDetail");
                        DataSourceReport.Tables.Remove("tbSum");
                        DataSourceReport.Tables.Remove("tbTotalBalance");
                    }
                    // tbInfo gets one header row: the dates formatted dd-MM-yyyy, the account with
                    // both names, and the debit/credit sums in local and foreign currency.
                    DataTable tbInfo = new DataTable("tbInfo");
                    tbInfo.Columns.Add("StartDateTime");
                    tbInfo.Columns.Add("EndDateTime");
                    tbInfo.Columns.Add("tk");
                    tbInfo.Columns.Add("ten_tk");
                    tbInfo.Columns.Add("ten_tk2");
                    tbInfo.Columns.Add("ps_no");
                    tbInfo.Columns.Add("ps_co");
                    tbInfo.Columns.Add("ps_no_nt");
                    tbInfo.Columns.Add("ps_co_nt");
                    DataSourceReport.Tables.Add(tbInfo);

                    cmd = new SqlCommand();
                    // The procedure name is field 1 of the pipe-separated store_proc entry. Field
                    // 2 is the balance procedure and field 3 the drill-down procedure.
                    cmd.CommandText = "Exec " + StartUp.CommandInfo["store_proc"].ToString().Split('|')[1] +
                                                        " @Tk ,@StartDate,@EndDate,@Ma_dvcs";
                    cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    // The result must contain at least two tables: detail rows first, totals
                    // second.
                    DataSet ds = Sql.ExcuteReader(cmd);
                    tbDetail = ds.Tables[0];
                    tbSum = ds.Tables[1];
                    // A DataTable can belong to only one DataSet, so each table is detached from
                    // ds before it is added to DataSourceReport.
                    ds.Tables.Remove(tbDetail); ds.Tables.Remove(tbSum);
                    tbDetail.TableName = "tbDetail";
                    tbSum.TableName = "tbSum";
                    DataSourceReport.Tables.Add(tbDetail);
                    DataSourceReport.Tables.Add(tbSum);
                    
                    // Only rows with bac_tk equal to 1 are summed, and an empty selection gives 0.
                    // Field<decimal> throws if one of these cells is DBNull.
                    decimal s_psno_nt = tbDetail.Select("bac_tk = 1").Sum(x => x.Field<decimal>("ps_no_nt"));
                    decimal s_psco_nt = tbDetail.Select("bac_tk = 1").Sum(x => x.Field<decimal>("ps_co_nt"));
                    decimal s_psno = tbDetail.Select("bac_tk = 1").Sum(x => x.Field<decimal>("ps_no"));
                    decimal s_psco = tbDetail.Select("bac_tk = 1").Sum(x => x.Field<decimal>("ps_co"));
                    tbInfo.Rows.Add(string.Format("{0:dd-MM-yyyy}", _StartDate),
                                     string.Format("{0:dd-MM-yyyy}", _EndDate),
                                     tk_cn, ten_tk, ten_tk2, s_psno, s_psco, s_psno_nt, s_psco_nt);
                    // The grid is bound to tbDetail's default view. The F5, Ctrl+R and
                    // PreviewKeyDown handlers are attached only here, so reloads do not add
                    // duplicates.
                    oBrowseF5 = new FormBrowse(StartupBase.SysObj, DataSourceReport.Tables["tbDetail"].DefaultView, tablename);
                    oBrowseF5.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowseF5.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    oBrowseF5.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    // Saves the filter that oBrowse_CTRL_R replays.
                    Tt_loc.get_TT(tk_cn, ten_tk, ten_tk2, _StartDate, _EndDate, ma_dvcs, KindReport);

                    // The grid is made read-only; changes come only through reloads.
                    oBrowseF5.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    // The title language follows StartupBase.M_LAN; "V" selects the Vietnamese
                    // text.
                    oBrowseF5.frmBrw.Title = StartupBase.M_LAN == "V" ? "Tổng hợp phát sinh theo tk đối ứng của tk " + tk_cn : "Total arising amount ref. account " + tk_cn;

                    cmdDuDC = new SqlCommand();
                    // Balance procedure. Its first table must have at least one row with Du_dk,
                    // Du_dk_nt, Du_ck and Du_ck_nt, which the summary rows below read.
                    cmdDuDC.CommandText = "Exec " + StartUp.CommandInfo["store_proc"].ToString().Split('|')[2] + " @Tk , @StartDate, @EndDate, @Ma_dvcs";
                    cmdDuDC.Parameters.Add("@Tk", SqlDbType.VarChar, 50).Value = Tk;
                    cmdDuDC.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                    cmdDuDC.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                    cmdDuDC.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

                    DataSet dsDuDC = Sql.ExcuteReader(cmdDuDC);
                    tbduDC = dsDuDC.Tables[0];
                    dsDuDC.Tables.Remove(tbduDC);
                    tbduDC.TableName = "tbTotalBalance";
                    DataSourceReport.Tables.Add(tbduDC);
                                                      
                }
                else
                {
                    // Reload path: only the parameter values of the first load's command change
                    // before it runs again.
                    cmd.Parameters["@Tk"].Value = Tk;
                    cmd.Parameters["@StartDate"].Value = StartDate;
                    cmd.Parameters["@EndDate"].Value = EndDate;
                    cmd.Parameters["@Ma_dvcs"].Value = ma_dvcs;

                    // Old tables are removed only if present. tbInfo is kept and its row is
                    // replaced further down.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    if (DataSourceReport.Tables.Contains("tbSum"))
                        DataSourceReport.Tables.Remove("tbSum");
                    if (DataSourceReport.Tables.Contains("tbTotalBalance"))
                        DataSourceReport.Tables.Remove("tbTotalBalance");

                    // Both queries run after the old tables are gone, so a failing query leaves
                    // DataSourceReport without them until the next reload.
                    DataSet ds = Sql.ExcuteReader(cmd);
                    tbDetail = ds.Tables[0];
                    tbSum = ds.Tables[1];
                    ds.Tables.Remove(tbDetail); ds.Tables.Remove(tbSum);
                    tbDetail.TableName = "tbDetail";
                    tbSum.TableName = "tbSum";

                    
                    oBrowseF5.frmBrw.Title = StartupBase.M_LAN == "V" ? "Tổng hợp phát sinh theo tk đối ứng của tk " + tk_cn : "Total arising amount ref. account " + tk_cn;

                    DataSet dsDuDC = Sql.ExcuteReader(cmdDuDC);
                    tbduDC = dsDuDC.Tables[0];
                    dsDuDC.Tables.Remove(tbduDC);
                    tbduDC.TableName = "tbTotalBalance";

                    // The single header row is cleared and rebuilt from the new detail sums.
                    DataSourceReport.Tables["tbInfo"].Rows.Clear();
                    decimal s_psno_nt = tbDetail.Select("bac_tk = 1").Sum(x => x.Field<decimal>("ps_no_nt"));
                    decimal s_psco_nt = tbDetail.Select("bac_tk = 1").Sum(x => x.Field<decimal>("ps_co_nt"));
                    decimal s_psno = tbDetail.Select("bac_tk = 1").Sum(x => x.Field<decimal>("ps_no"));
                    decimal s_psco = tbDetail.Select("bac_tk = 1").Sum(x => x.Field<decimal>("ps_co"));
                    DataSourceReport.Tables["tbInfo"].Rows.Add(string.Format("{0:dd-MM-yyyy}", _StartDate),
                                     string.Format("{0:dd-MM-yyyy}", _EndDate),
                                     tk_cn, ten_tk, ten_tk2, s_psno, s_psco, s_psno_nt, s_psco_nt);
                    DataSourceReport.Tables.Add(tbDetail);
                    DataSourceReport.Tables.Add(tbSum);
                    DataSourceReport.Tables.Add(tbduDC);
                    // The field layout is rebuilt from tbDetail's columns under the same
                    // configuration name. Sum fields are recreated and the grid is rebound to the
                    // new view.
                    oBrowseF5.DataGrid.FieldLayouts.Clear();
                    FieldLayout oFieldLayout = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowseF5.DataGrid as BasicGridView, tablename, tbDetail);
                    oBrowseF5.DataGrid.FieldLayouts.Add(oFieldLayout);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowseF5.DataGrid as BasicGridView, tablename);
                    oBrowseF5.DataGrid.DataSource = tbDetail.DefaultView;


                    // Clears every summary definition on the first layout, so the balance rows
                    // added below replace those of the previous load instead of adding to them.
                    oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();// xoa toan bo summaty fieldn du cu`

                    oBrowseF5.UpdateSumaryFields();
                    oBrowseF5.SetActiveRecord();

                }


                // Opening-balance label, shown in ten_tk or ten_tk2 depending on language. The
                // sign of Du_dk picks the text: positive for debit, negative for credit, zero for
                // plain opening balance.
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition { SourceFieldName = StartupBase.M_LAN.Equals("V") ?"ten_tk" : "ten_tk2", StringFormat = StartupBase.M_LAN=="V" ? Convert.ToDouble(tbduDC.Rows[0]["Du_dk"])>0 ?  "Số dư nợ đầu kỳ:" : Convert.ToDouble(tbduDC.Rows[0]["Du_dk"])<0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:" : Convert.ToDouble(tbduDC.Rows[0]["Du_dk"])>0 ? "Opening debit balance:" : Convert.ToDouble(tbduDC.Rows[0]["Du_dk"])<0? "Opeining credit balance:" : "Opening balance:", Calculator = new ValueSummaryCalculator() });
                // A positive Du_dk is formatted with M_IP_TIEN and placed under ps_no, and a
                // negative one goes under ps_co as its absolute value. The other column gets " ";
                // for example, Du_dk = -1500 leaves ps_no blank and puts 1500 under ps_co.
                SummaryDefinition psNo = new SummaryDefinition();
                psNo.SourceFieldName = "ps_no";
                if (Convert.ToDouble(tbduDC.Rows[0]["Du_dk"]) > 0)
                    psNo.StringFormat = Convert.ToDouble(tbduDC.Rows[0]["Du_dk"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
                else psNo.StringFormat = " ";
                psNo.Calculator = new ValueSummaryCalculator();
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(psNo);

                SummaryDefinition psCo = new SummaryDefinition();
                psCo.SourceFieldName = "ps_co";
                if (Convert.ToDouble(tbduDC.Rows[0]["Du_dk"]) < 0)
                    psCo.StringFormat = Math.Abs(Convert.ToDouble(tbduDC.Rows[0]["Du_dk"])).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
                else psCo.StringFormat = " ";
                psCo.Calculator = new ValueSummaryCalculator();
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(psCo);

                // Same debit/credit split for the foreign-currency opening balance Du_dk_nt,
                // formatted with M_IP_TIEN_NT.
                SummaryDefinition psNo_nt = new SummaryDefinition();
                psNo_nt.SourceFieldName = "ps_no_nt";
                if (Convert.ToDouble(tbduDC.Rows[0]["Du_dk_nt"]) > 0)
                    psNo_nt.StringFormat = Convert.ToDouble(tbduDC.Rows[0]["Du_dk_nt"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else psNo_nt.StringFormat = " ";
                psNo_nt.Calculator = new ValueSummaryCalculator();
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(psNo_nt);

                SummaryDefinition psCo_nt = new SummaryDefinition();
                psCo_nt.SourceFieldName = "ps_co_nt";
                if (Convert.ToDouble(tbduDC.Rows[0]["Du_dk_nt"]) < 0)
                    psCo_nt.StringFormat = Math.Abs(Convert.ToDouble(tbduDC.Rows[0]["Du_dk_nt"])).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else psCo_nt.StringFormat = " ";
                psCo_nt.Calculator = new ValueSummaryCalculator();
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(psCo_nt);

                // Label row for the period totals whose amounts AddValueSummary supplies below.
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition { SourceFieldName = StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2", StringFormat = StartupBase.M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:", Calculator = new ValueSummaryCalculator() });

                // Totals come from the first row of tbSum. ToDec turns null or DBNull into 0.
                ps_no_nt = this.ToDec(tbSum.Rows[0]["ps_no_nt"]);
                ps_co_nt = this.ToDec(tbSum.Rows[0]["ps_co_nt"]);
                ps_no = this.ToDec(tbSum.Rows[0]["ps_no"]);
                ps_co = this.ToDec(tbSum.Rows[0]["ps_co"]);

                // Pairs each field name with its formatted total, using M_IP_TIEN_NT for the
                // foreign-currency columns and M_IP_TIEN for the local ones.
                oBrowseF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" }, new string[] { string.Format("{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", ps_no_nt), string.Format("{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", ps_co_nt) });
                oBrowseF5.AddValueSummary(new string[] { "ps_no", "ps_co" }, new string[] { string.Format("{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() + "}", ps_no), string.Format("{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() + "}", ps_co) });

                // Closing-balance label, chosen by the sign of Du_ck with the same rules as the
                // opening label.
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition { SourceFieldName = StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2", StringFormat = StartupBase.M_LAN=="V" ? Convert.ToDouble(tbduDC.Rows[0]["Du_ck"])>0 ? "Số dư nợ cuối kỳ:" : Convert.ToDouble(tbduDC.Rows[0]["Du_ck"])<0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:" : Convert.ToDouble(tbduDC.Rows[0]["Du_ck"])>0 ? "Closing debit balance:" : Convert.ToDouble(tbduDC.Rows[0]["Du_ck"])<0? "Closing credit balance:" : "Closing balance:", Calculator = new ValueSummaryCalculator() });
                // A positive Du_ck is shown under ps_no, and a negative one under ps_co as its
                // absolute value.
                SummaryDefinition psNo1 = new SummaryDefinition();
                psNo1.SourceFieldName = "ps_no";
                if (Convert.ToDouble(tbduDC.Rows[0]["Du_ck"]) > 0)
                    psNo1.StringFormat = Convert.ToDouble(tbduDC.Rows[0]["Du_ck"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
                else psNo1.StringFormat = " ";
                psNo1.Calculator = new ValueSummaryCalculator();
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(psNo1);

                SummaryDefinition psCo1 = new SummaryDefinition();
                psCo1.SourceFieldName = "ps_co";
                if (Convert.ToDouble(tbduDC.Rows[0]["Du_ck"]) < 0)
                    psCo1.StringFormat = Math.Abs(Convert.ToDouble(tbduDC.Rows[0]["Du_ck"])).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString());
                else psCo1.StringFormat = " ";
                psCo1.Calculator = new ValueSummaryCalculator();
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(psCo1);

                // Foreign-currency closing balance Du_ck_nt, split by sign in the same way.
                SummaryDefinition psNo_nt1 = new SummaryDefinition();
                psNo_nt1.SourceFieldName = "ps_no_nt";
                if (Convert.ToDouble(tbduDC.Rows[0]["Du_ck_nt"]) > 0)
                    psNo_nt1.StringFormat = Convert.ToDouble(tbduDC.Rows[0]["Du_ck_nt"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else psNo_nt1.StringFormat = " ";
                psNo_nt1.Calculator = new ValueSummaryCalculator();
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(psNo_nt1);

                SummaryDefinition psCo_nt1 = new SummaryDefinition();
                psCo_nt1.SourceFieldName = "ps_co_nt";
                if (Convert.ToDouble(tbduDC.Rows[0]["Du_ck_nt"]) < 0)
                    psCo_nt1.StringFormat = Math.Abs(Convert.ToDouble(tbduDC.Rows[0]["Du_ck_nt"])).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else psCo_nt1.StringFormat = " ";
                psCo_nt1.Calculator = new ValueSummaryCalculator();
                oBrowseF5.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(psCo_nt1);


                // Only the first load opens the window. ShowDialog blocks until it closes, while
                // reloads update the window already open.
                if (isFirstLoad)
                {
                    oBrowseF5.frmBrw.LanguageID = "GLTH1TF5";
                    oBrowseF5.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Null or DBNull gives 0m. Any other value must be a boxed decimal, otherwise the unboxing
        /// cast throws, for example on a boxed double.
        /// </summary>
        private decimal ToDec(object value)
        {
            return value == null || value == DBNull.Value ? 0m : (decimal)value;
        }
        /// <summary>
        /// Load lại data khi cập nhập sổ
        /// </summary>
        private void oBrowse_CTRL_R(Object sender, EventArgs e)
        {
            // Repeats the first-load call with isFirstLoad false, refreshing data and summaries in
            // the open window.
            CallGridVouchers(false, Tt_loc._tk, Tt_loc._ten_tk, Tt_loc._ten_tk2, Tt_loc._startdate, Tt_loc._enddate, Tt_loc._ma_dvcs, Tt_loc._loai_bc);
        }

        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live keyboard state, not e.Key. F5 counts only when no modifier keys are
            // held.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }
        }

        private void oBrowse_F5(Object sender, EventArgs e)
        {
            try
            {
                // Summary and other non-data records are ignored, as is the case with no active
                // record.
                if (oBrowseF5.ActiveRecord == null || oBrowseF5.ActiveRecord.RecordType != RecordType.DataRecord)
                        return;
                // The counterpart account comes from the tk_du cell of the active row.
                Tk_du = oBrowseF5.ActiveRecord.Cells["tk_du"].Value.ToString();
                SqlCommand cmd = new SqlCommand();
                // Drill-down procedure from field 3 of store_proc. It takes the saved account,
                // dates and unit plus tk_du.
                cmd.CommandText = "Exec " + StartUp.CommandInfo["store_proc"].ToString().Split('|')[3] +
                                    " @Tk, @Tk_du , @StartDate , @EndDate, @Ma_dvcs";
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@Tk_du", SqlDbType.VarChar).Value = Tk_du;
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

                // Shows the first result table. The field layout name comes from
                // GetTable4DetailShow for the current report kind.
                FormBrowse oBrowse = new FormBrowse(StartupBase.SysObj, Sql.ExcuteReader(cmd).Tables[0].DefaultView, GetTable4DetailShow(KindStyleReport));
                // Esc closes this drill-down window.
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                // The title is first built in Vietnamese and passed through SysFunc.Cat_Dau, then
                // replaced by the English text when M_LAN is not "V".
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps tk " + Tk + " đối ứng với tk " + Tk_du);
                if (StartupBase.M_LAN != "V")
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Detail of account " + Tk + " Ref. account " + Tk_du);

                // Both language branches use dien_giai as the label column; only the label text
                // changes.
                oBrowse.AddValueSummary(new string[] { StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai" }, new string[] { StartupBase.M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" });
                // Column sums for the foreign-currency and local amounts, formatted with their
                // option patterns.
                oBrowse.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:"+StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString()+"}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "ps_no", "ps_co" },  "{0:"+StartupBase.SysObj.GetOption("M_IP_TIEN").ToString()+"}", SummaryCalculator.Sum );
                oBrowse.frmBrw.LanguageID = "GLTH1TF5Detail";

                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The sender must be the FormBrowse that raised Esc; its window is closed.
        /// </summary>
        private void oBrowse_Esc(Object sender, EventArgs e)
        {
            ((sender as FormBrowse).frmBrw as Window).Close();
        }

        /// <summary>
        /// Creates a ReportManager with the rep_file entry and the report kind. DSCopyWithFilter
        /// then gets the main grid and DataSourceReport by reference for tbDetail, and the whole
        /// data set is previewed.
        /// </summary>
        private void oBrowse_F7(Object sender, EventArgs e)
        {
            ReportManager rpm = new ReportManager(StartupBase.SysObj, StartUp.CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowseF5.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            rpm.Preview(DataSourceReport);
        }
        /// <summary>
        /// Picks Vbrowse or Ebrowse by the upper-cased M_LAN option, then entry 1 or 2 by report
        /// kind. It returns field 1 of the pipe-separated value, so "a|b|c" gives "b".
        /// </summary>
        private string GetTableShow(int KindReport)
        {
            string tablename = string.Empty;
            // Upper-casing means "v" also selects the Vietnamese entries. Any other language uses
            // the E entries.
            switch (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] arrV = StartUp.CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (arrV.Length > 1) tablename = arrV[1];
                            break;
                        case 2:
                            string[] arrV1 = StartUp.CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (arrV1.Length > 1) tablename = arrV1[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] arrE = StartUp.CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (arrE.Length > 1) tablename = arrE[1];
                            break;
                        case 2:
                            string[] arrE1 = StartUp.CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (arrE1.Length > 1) tablename = arrE1[1];
                            break;
                    }
                    break;
            }
            return tablename;
        }
        /// <summary>
        /// Same selection, but it compares StartupBase.M_LAN without upper-casing and reads field
        /// 2, so "a|b|c" gives "c".
        /// </summary>
        private string GetTable4DetailShow(int KindReport)
        {
            string tablename = string.Empty;
            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] arrV = StartUp.CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (arrV.Length > 1) tablename = arrV[2];
                            break;
                        case 2:
                            string[] arrV1 = StartUp.CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (arrV1.Length > 1) tablename = arrV1[2];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] arrE = StartUp.CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (arrE.Length > 1) tablename = arrE[2];
                            break;
                        case 2:
                            string[] arrE1 = StartUp.CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (arrE1.Length > 1) tablename = arrE1[2];
                            break;
                    }
                    break;
            }
            return tablename;
        }
        /// <summary>
        /// Runs COUNT over ma_dvcs in dmdvcs through ExcuteScalar, which counts only non-null
        /// codes. int.Parse then reads the scalar's string form.
        /// </summary>
        private int GetCountDVCS()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";
            int count = int.Parse(StartupBase.SysObj.ExcuteScalar(cmd).ToString());
            return count;
        }
    }
}
