/*
 * Runs a two-level account report for one customer over a date range. Run reads system options and
 * the menu's command row, then opens the search form modally. CallGridVouchers fills a grid from
 * the first stored procedure named in store_proc, loads opening and closing balances from
 * Du_dauky_cuoiky_KH, and builds summary rows from them. From the grid, F5 drills into the active
 * row's tk_du through the second procedure, F7 previews the printed report, Ctrl+L reopens the
 * search form and Ctrl+R reruns the queries. All state lives in static fields, so the first-load
 * call must come before any refresh, because a refresh reuses the commands, grid and data set
 * built then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroTra;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Collections;
using System.Data;
using LorlaNor;
using System.Data.SqlClient;
using SmReport;
using LorlaNor.SM.FormBrowse;

namespace Arth1
{
    /// <summary>
    /// Holds one report session in static fields shared by Run, CallGridVouchers and the key
    /// handlers, so a second session would overwrite the first one's form, grid and commands.
    /// </summary>
    class StartUp : StartupBase
    {
       /// <summary>
       /// Created by Run; the F5 and Ctrl+R handlers read its text boxes, date fields and filter,
       /// so while the grid is open it has to be hidden rather than closed.
       /// </summary>
       private static FrmLoc _frmSearch;           
       /// <summary>
       /// False while the grid dialog is open and set true once it returns, so the Closing handlers
       /// added in oBrowse_CTRL_L stop cancelling the close.
       /// </summary>
       private static bool browseClosed;
       private static FormBrowse oBrowse;
       /// <summary>
       /// The menu's command row. Columns read here are bar and bar2 (titles), store_proc (two
       /// procedure names separated by '|'), rep_file, and Vbrowse1, Vbrowse2, Ebrowse1 and
       /// Ebrowse2 (layout names).
       /// </summary>
       private static DataRow CommandInfo;
       public static DateTime M_ngay_ct0;
       public static string M_ma_nt0;
       /// <summary>
       /// Must be non-null before CallGridVouchers runs, because the balance condition calls
       /// Replace on it.
       /// </summary>
       public static string Ma_dvcs;
       /// <summary>
       /// Data handed to the report preview; it holds the tables "tbDetail" and "tbTotalBalance". A
       /// first load replaces the whole set and a refresh swaps both tables.
       /// </summary>
       public static DataSet DataSourceReport = new DataSet();
       /// <summary>
       /// The list query, built on the first load and reused on refresh with only its parameters
       /// replaced, so the procedure name stays the one read on the first load.
       /// </summary>
       static SqlCommand cmd;
       /// <summary>
       /// The balance query, built on the first load; a refresh updates its three parameters by
       /// name.
       /// </summary>
       static SqlCommand cmdDuDC;
       /// <summary>
       /// Numeric format strings for home-currency (M_IP_TIEN) and _nt (M_IP_TIEN_NT) amounts, read
       /// once in Run.
       /// </summary>
       private static string M_IP_TIEN, M_IP_TIEN_NT;
       /// <summary>
       /// Account from the latest CallGridVouchers call, so a drill-down matches the rows in the
       /// grid even if the search form's text has been changed since.
       /// </summary>
       static string g_tk_cn;
       /// <summary>
       /// Customer from the latest CallGridVouchers call, used by both drill-down handlers for the
       /// same reason.
       /// </summary>
       static string g_ma_kh;
       /// <summary>
       /// Either 1 or 2 once CallGridVouchers has run, and -1 before that; with -1, GetTableShow
       /// returns an empty string.
       /// </summary>
       static int KindStyleReport = -1;
       /// <summary>
       /// Reads the options this report needs, then opens the search form if a command row was
       /// found; ShowDialog blocks Run until that form closes.
       /// </summary>
       public override void Run()
       {
           Namespace = "Arth1";
            try
            {
                // When GetCommandInfo returns null, no form opens and Run returns without showing
                // anything.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // The cast throws if the variable is not a DateTime; the catch below logs it.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
         
                if (CommandInfo != null)
                {
                    _frmSearch = new FrmLoc();
                    // Reset on each run, because this static flag is still true after an earlier
                    // grid was closed.
                    browseClosed = false;
                    // The title comes from bar when M_LAN is "V" and from bar2 for any other
                    // value.
                    _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading options or showing the form is logged and not
                // rethrown.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
       /// <summary>
       /// With isFirstLoad true, this builds the browse window, wires its keys, loads both tables,
       /// adds summaries and blocks in ShowDialog until the grid closes. With false, it reruns both
       /// queries into the existing window and rebuilds its layout and summaries. KindReport picks
       /// the layout set.
       /// </summary>
       public static void CallGridVouchers(bool isFirstLoad, string tk_cn, string ma_kh, string filter, string ten_kh, object StartDate, object EndDate, bool KindReport)
        {
            try
            {
                // For example, KindReport true stores 1 and false stores 2; GetTableShow and
                // ReportManager both use this value.
                KindStyleReport = KindReport ? 1 : 2;
                g_tk_cn = tk_cn;
                g_ma_kh = ma_kh;
                DataTable dtDetails;
                DataTable dtTotalBalance;
                DataSet ds, ds2;

                if (isFirstLoad)
                {
                    #region Load lần đầu

                    cmd = new SqlCommand();
                    // store_proc holds two procedure names split by '|'; for "P1|P2" this list
                    // query runs P1, and the drill-down runs P2.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Tk_cn , @Ma_kh , @StartDate,@EndDate,@Filter";
                    cmd.Parameters.Add("@Tk_cn", SqlDbType.Char, 16).Value = tk_cn;
                    cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar, 50).Value = ma_kh;
                    // An empty date is sent as "", and any other value is cast to DateTime and
                    // sent as eight yyyyMMdd digits. A null StartDate throws on ToString, and the
                    // catch below logs it.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Filter", SqlDbType.NVarChar).Value = filter;
                    ds = SysObj.ExcuteReader(cmd);
                    dtDetails = ds.Tables[0];
                    // A DataTable can belong to only one DataSet, so it is removed from the
                    // query's set before it is added to DataSourceReport, where Add would
                    // otherwise throw.
                    ds.Tables.Remove(dtDetails);
                    dtDetails.TableName = "tbDetail";
                    // A new set makes a first load start with no tables left over from an earlier
                    // session.
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dtDetails);

                    // Detail index 0 selects the main grid's layout name from the Vbrowse or
                    // Ebrowse column.
                    oBrowse = new FormBrowse(SysObj, dtDetails.DefaultView, GetTableShow(KindStyleReport, 0));

                    // F7 opens the printed-report preview through f.
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(f);
                    // Drill-down on the active row's tk_du. This delegate captures the dates and
                    // filter passed to this first-load call, so it keeps them after a Ctrl+R
                    // refresh. The customer text it reads here appears only in the English title.
                    oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(delegate(object s, EventArgs e) 
                    {
                        try
                        {
                            ma_kh = _frmSearch.txtCustomer.Text.Trim();
                            // Summary and group rows have no tk_du cell, so only data records open
                            // a detail.
                            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                                return;

                            SqlCommand cmd2 = new SqlCommand();
                            // Takes the second procedure name; if store_proc has no '|', indexing
                            // [1] throws and the catch logs it.
                            cmd2.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @Tk_cn , @Ma_kh , @StartDate,@EndDate, @Tk_du, @Filter";
                            cmd2.Parameters.Add("@Tk_cn", SqlDbType.Char, 16).Value = g_tk_cn;
                            cmd2.Parameters.Add("@Ma_kh", SqlDbType.VarChar, 50).Value = g_ma_kh;
                            cmd2.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                            cmd2.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                            cmd2.Parameters.Add("@Tk_du", SqlDbType.Char, 16).Value = oBrowse.ActiveRecord.Cells["tk_du"].Value.ToString();
                            cmd2.Parameters.Add("@Filter", SqlDbType.VarChar).Value = filter;

                            FormBrowse frmShowDetail = new FormBrowse(SysObj, SysObj.ExcuteReader(cmd2).Tables[0].DefaultView,
                                    GetTableShow(KindStyleReport, 1));

                            // The detail grid is read-only.
                            frmShowDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                            if (M_LAN.Equals("V"))
                                frmShowDetail.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của Tk " + g_tk_cn + ", Kh " + g_ma_kh + " đối ứng với tk " + oBrowse.ActiveRecord.Cells["tk_du"].Value.ToString().Trim());
                            else
                                frmShowDetail.frmBrw.Title = SysFunc.Cat_Dau("Details of the account arising " + tk_cn + ", Customer " + ma_kh + " corresponding account " + oBrowse.ActiveRecord.Cells["tk_du"].Value.ToString().Trim());

                            // The detail window shows a label in dien_giai and sums of the four
                            // amount columns, formatted with the _nt or home-currency format.
                            frmShowDetail.AddValueSummary(new string[] { "dien_giai" }, new string[] { M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" });
                            frmShowDetail.AddTotalSummary(new string[] { "ps_no_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                               SummaryCalculator.Sum);
                            frmShowDetail.AddTotalSummary(new string[] { "ps_co_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                                SummaryCalculator.Sum);

                            frmShowDetail.AddTotalSummary(new string[] { "ps_no" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}",
                                SummaryCalculator.Sum);
                            frmShowDetail.AddTotalSummary(new string[] { "ps_co" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}",
                                SummaryCalculator.Sum);

                            // Arth1_1 marks the detail window, as opposed to Arth1_2 for the main
                            // grid.
                            frmShowDetail.frmBrw.LanguageID = "Arth1_1";
                            frmShowDetail.ShowDialog();
                        }
                        catch (Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                        }
                    });
                    // Ctrl+R reruns the queries from the search form; Ctrl+L shows that form
                    // again.
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    // Runs oBrowse_F5 when F5 is down with no modifier keys.
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;


                    // The main grid is read-only, and its title follows the same bar or bar2
                    // choice as the search form.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    if (M_LAN.Equals("V")){
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString().Trim());}
                    else {
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString().Trim());
                    }
                #region Lay Du dau ky , Du cuoi ky
                
                // Balances come from Du_dauky_cuoiky_KH with the dates and a where-style condition
                // string. Single quotes are doubled so a value such as O'Neil stays inside its
                // literal. The account and unit are matched as prefixes, so tk_cn "131" also
                // matches "1311".
                cmdDuDC = new SqlCommand();
                cmdDuDC.CommandText = "Exec [dbo].[Du_dauky_cuoiky_KH] @StartDate , @EndDate , @Condition ";
                cmdDuDC.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmdDuDC.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmdDuDC.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = "  ma_kh = '" + ma_kh.Replace("'", "''") + "' and tk like '" + tk_cn.Replace("'", "''") + "%' and ma_dvcs like '" + Ma_dvcs.Replace("'", "''") + "%'";

                ds2 = SysObj.ExcuteReader(cmdDuDC);
                // The summary code below reads Rows[0] of this table; an empty result throws when
                // it is indexed, and the catch logs it.
                dtTotalBalance = ds2.Tables[0];
                ds2.Tables.Remove(dtTotalBalance);
                dtTotalBalance.TableName = "tbTotalBalance";
                DataSourceReport.Tables.Add(dtTotalBalance);

                #endregion

                }
                else
                {

                #region Lọc ngày, load lại dữ liệu
                    // A refresh needs the first load to have run, since cmd, cmdDuDC and oBrowse
                    // are null until then. The parameters are cleared before being re-added, which
                    // avoids duplicate names.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@Tk_cn", SqlDbType.Char, 16).Value = tk_cn;
                    cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar, 50).Value = ma_kh;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Filter", SqlDbType.NVarChar).Value = filter;

                    // The old tbDetail is removed first, because adding a second table with the
                    // same name throws.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                    {
                        DataSourceReport.Tables.Remove("tbDetail");
                    }


                    ds = SysObj.ExcuteReader(cmd);
                    dtDetails = ds.Tables[0];
                    ds.Tables.Remove(dtDetails);
                    dtDetails.TableName = "tbDetail";

                    // Same for tbTotalBalance, whose replacement is added further down.
                    if (DataSourceReport.Tables.Contains("tbTotalBalance"))
                    {
                        DataSourceReport.Tables.Remove("tbTotalBalance");
                    }

                    // Only the values change here; the parameter objects created on the first load
                    // are kept.
                    cmdDuDC.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmdDuDC.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmdDuDC.Parameters["@Condition"].Value = "  ma_kh = '" + ma_kh.Replace("'", "''") + "' and tk like '" + tk_cn.Replace("'", "''") + "%' and ma_dvcs like '" + Ma_dvcs.Replace("'", "''") + "%'";

                    ds2 = SysObj.ExcuteReader(cmdDuDC);
                    dtTotalBalance = ds2.Tables[0];
                    ds2.Tables.Remove(dtTotalBalance);
                    dtTotalBalance.TableName = "tbTotalBalance";

                    var M_MA_FILE = GetTableShow(KindStyleReport, 0);

                    // The layout is rebuilt because a Ctrl+R call can switch KindStyleReport and
                    // so the layout name. The old field layouts are cleared, a layout is built
                    // from the new table, and its sum fields are set up.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout layout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, M_MA_FILE, dtDetails);
                    oBrowse.DataGrid.FieldLayouts.Add(layout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, M_MA_FILE);

                    //Đổ dữ liệu
                    oBrowse.DataGrid.DataSource = dtDetails.DefaultView;

                    // Both new tables go into DataSourceReport only after the grid has been bound
                    // to the new rows.
                    DataSourceReport.Tables.Add(dtDetails);
                    DataSourceReport.Tables.Add(dtTotalBalance);

                    #endregion

                    #region Clean data bewteen quaries
                    // Clears the previous run's summary rows so the section below does not add a
                    // second set.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();

                    // FindName with an as-cast yields null if no btnEdit exists; the next line
                    // would then throw, and the catch logs it.
                    System.Windows.Controls.Button btn1 = oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button;
                    btn1.IsEnabled = false;

                    #endregion
                }

                #region Summary



                if (SysObj.GetOption("M_LAN").ToString() == "V")
                    {
                        string Opening = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_dau_ky"]) > 0 ? "Số dư nợ đầu kỳ:" : Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_dau_ky"]) > 0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:";
                        string Closing = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_cuoi_ky"]) > 0 ? "Số dư nợ cuối kỳ:" : Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_cuoi_ky"]) > 0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:";
                    }
                    else
                    {
                        string Opening = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_dau_ky"]) > 0 ? "Opening debit balance:" : Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_dau_ky"]) > 0 ? "Opening credit balance:" : "Opening balance:";
                        string Closing = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_cuoi_ky"]) > 0 ? "Closing debit balance:" : Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_cuoi_ky"]) > 0 ? "Closing credit balance:":"Closing balance:";
                    }

                    #region Số dư đầu kỳ

                    // The label used is the debit one when Du_no_dau_ky > 0, otherwise the credit
                    // one when Du_co_dau_ky > 0, otherwise the plain one. For example, debit 0 and
                    // credit 700 give the credit label.
                    string _openingBalance = string.Empty;
                    string _openingDebitBalance = string.Empty;
                    string _openingCreditBalance = string.Empty;

                    if (M_LAN.Equals("V"))
                    {
                        _openingBalance = "Số dư đầu kỳ:";
                        _openingDebitBalance = "Số dư nợ đầu kỳ:";
                        _openingCreditBalance = "Số dư có đầu kỳ:";
                    }
                    else
                    {
                        _openingBalance = "Opening balance:";
                        _openingDebitBalance = "Opening debit balance:";
                        _openingCreditBalance = "Opening credit balance:";
                    }

                    #endregion

                    // Summary rows are added in this order: opening label, opening amounts in the
                    // four amount columns, period label, period sums, closing label, closing
                    // amounts. Each StringFormat carries prepared text instead of a placeholder.
                    // The label goes under ten_tk for "V" and under ten_tk2 otherwise.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new
                Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    SourceFieldName = (M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"),
                    StringFormat = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_dau_ky"]) > 0 ? _openingDebitBalance : Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_dau_ky"]) > 0 ? _openingCreditBalance : _openingBalance,
                    Calculator = new ValueSummaryCalculator()

                });

                    Infragistics.Windows.DataPresenter.SummaryDefinition _sumDefinition = new Infragistics.Windows.DataPresenter.SummaryDefinition();
                    _sumDefinition.SourceFieldName = "ps_no";
                    // A positive opening debit is formatted with M_IP_TIEN; zero or a negative
                    // value shows "0". With debit 0 and credit 700, ps_no shows "0" and ps_co
                    // shows 700 in that format.
                    _sumDefinition.StringFormat = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_dau_ky"]) > 0 ? Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_dau_ky"]).ToString(SysObj.GetOption("M_IP_TIEN").ToString()) :"0";
                    _sumDefinition.Calculator = new ValueSummaryCalculator();
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(_sumDefinition);

                    Infragistics.Windows.DataPresenter.SummaryDefinition _sumDefinition2 = new Infragistics.Windows.DataPresenter.SummaryDefinition();
                    _sumDefinition2.SourceFieldName = "ps_co";
                    // The credit side follows the same rule with Du_co_dau_ky.
                    _sumDefinition2.StringFormat = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_dau_ky"]) > 0 ? Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_dau_ky"]).ToString(SysObj.GetOption("M_IP_TIEN").ToString()) : "0";
                    _sumDefinition2.Calculator = new ValueSummaryCalculator();
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(_sumDefinition2);

                    Infragistics.Windows.DataPresenter.SummaryDefinition _sumDefinition11 = new Infragistics.Windows.DataPresenter.SummaryDefinition();
                    _sumDefinition11.SourceFieldName = "ps_no_nt";
                    // The _nt columns use M_IP_TIEN_NT, and their fallback text is "0,00" rather
                    // than "0".
                    _sumDefinition11.StringFormat = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_dau_ky_nt"]) > 0 ? Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_dau_ky_nt"]).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString()): "0,00";
                    _sumDefinition11.Calculator = new ValueSummaryCalculator();
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(_sumDefinition11);

                    Infragistics.Windows.DataPresenter.SummaryDefinition _sumDefinition22 = new Infragistics.Windows.DataPresenter.SummaryDefinition();
                    _sumDefinition22.SourceFieldName = "ps_co_nt";
                    _sumDefinition22.StringFormat = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_dau_ky_nt"]) > 0 ? Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_dau_ky_nt"]).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString()) : "0,00";
                    _sumDefinition22.Calculator = new ValueSummaryCalculator();
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(_sumDefinition22);

                    // Label row for the period totals that follow.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new
              Infragistics.Windows.DataPresenter.SummaryDefinition()
              {
                  SourceFieldName = (M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"),
                  StringFormat = M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ:" : "Total arising amount:",
                  Calculator = new ValueSummaryCalculator()
              });


                    // Sums over the grid's rows, with the format wrapped as "{0:" + format + "}".
                    oBrowse.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}",
                        SummaryCalculator.Sum);
                    oBrowse.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                        SummaryCalculator.Sum);

                    #region Số dư cuối kỳ

                    // The closing label follows the same debit, then credit, then plain rule,
                    // using the closing balances.
                    string _closingBalance = string.Empty;
                    string _closingDebitBalance = string.Empty;
                    string _closingCreditBalance = string.Empty;

                    if (M_LAN.Equals("V"))
                    {
                        _closingBalance = "Số dư cuối kỳ:";
                        _closingDebitBalance = "Số dư nợ cuối kỳ:";
                        _closingCreditBalance = "Số dư có cuối kỳ:";
                    }
                    else
                    {
                        _closingBalance = "Closing balance:";
                        _closingDebitBalance = "Closing debit balance:";
                        _closingCreditBalance = "Closing credit balance:";
                    }

                    #endregion


                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new
               Infragistics.Windows.DataPresenter.SummaryDefinition()
               {
                   SourceFieldName = (M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"),
                   StringFormat = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_cuoi_ky"]) > 0 ? _closingDebitBalance : Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_cuoi_ky"]) > 0 ? _closingCreditBalance : _closingBalance,
                   Calculator = new ValueSummaryCalculator()
               });

                    Infragistics.Windows.DataPresenter.SummaryDefinition _sumDefinition3 = new Infragistics.Windows.DataPresenter.SummaryDefinition();
                    _sumDefinition3.SourceFieldName = "ps_no";
                    // Closing amounts follow the same positive-or-fallback rule as the opening
                    // ones.
                    _sumDefinition3.StringFormat = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_cuoi_ky"]) > 0 ?  Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_cuoi_ky"]).ToString(SysObj.GetOption("M_IP_TIEN").ToString()) : "0";
                    _sumDefinition3.Calculator = new ValueSummaryCalculator();
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(_sumDefinition3);

                    Infragistics.Windows.DataPresenter.SummaryDefinition _sumDefinition4 = new Infragistics.Windows.DataPresenter.SummaryDefinition();
                    _sumDefinition4.SourceFieldName = "ps_co";
                    _sumDefinition4.StringFormat = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_cuoi_ky"]) > 0 ? Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_cuoi_ky"]).ToString(SysObj.GetOption("M_IP_TIEN").ToString()): "0";
                    _sumDefinition4.Calculator = new ValueSummaryCalculator();
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(_sumDefinition4);

                    Infragistics.Windows.DataPresenter.SummaryDefinition _sumDefinition111 = new Infragistics.Windows.DataPresenter.SummaryDefinition();
                    _sumDefinition111.SourceFieldName = "ps_no_nt";
                    _sumDefinition111.StringFormat = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_cuoi_ky_nt"]) > 0 ? Convert.ToDouble(dtTotalBalance.Rows[0]["Du_no_cuoi_ky_nt"]).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString()) : "0,00";
                    _sumDefinition111.Calculator = new ValueSummaryCalculator();
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(_sumDefinition111);

                    Infragistics.Windows.DataPresenter.SummaryDefinition _sumDefinition222 = new Infragistics.Windows.DataPresenter.SummaryDefinition();
                    _sumDefinition222.SourceFieldName = "ps_co_nt";
                    _sumDefinition222.StringFormat = Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_cuoi_ky_nt"]) > 0 ? Convert.ToDouble(dtTotalBalance.Rows[0]["Du_co_cuoi_ky_nt"]).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString()) : "0,00";
                    _sumDefinition222.Calculator = new ValueSummaryCalculator();
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(_sumDefinition222);

                #endregion

                    // Only a first load shows the window. ShowDialog blocks until the grid closes;
                    // browseClosed is set before Close so the Closing handlers no longer cancel,
                    // and the search form really closes.
                    if (isFirstLoad)
                    {
                        oBrowse.frmBrw.LanguageID = "Arth1_2";
                        oBrowse.ShowDialog();
                        browseClosed = true;

                      
                        _frmSearch.Close();
                    }
            }
            catch (Exception ex)
            {
                // Any query, cast or summary failure is logged and not rethrown, which leaves
                // whatever was updated before it in place.
                SmErrorLib.ErrorLog.CatchMessage(ex);
               
            }
            #endregion

            
        }

       /// <summary>
       /// Returns 0 for null or for text that decimal.TryParse rejects, since a failed TryParse
       /// leaves result at 0; for example "abc" gives 0. Parsing uses the current culture.
       /// </summary>
       private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);

            return result;
        }

         private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Checks the live keyboard state, so F5 combined with Ctrl, Shift or Alt does not open
            // a detail.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                oBrowse_F5(null, null);
              
            }
        }

       /// <summary>
       /// Same drill-down as the F5 delegate, but the dates and filter are read from the search
       /// form at the time of the key press. The account and customer still come from g_tk_cn and
       /// g_ma_kh.
       /// </summary>
       private static void oBrowse_F5(object sender, EventArgs e)
       {
           try
           {
               string ma_kh = _frmSearch.txtCustomer.Text.Trim();
               if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                   return;

               SqlCommand cmd2 = new SqlCommand();
               cmd2.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @Tk_cn , @Ma_kh , @StartDate,@EndDate, @Tk_du, @Filter";
               cmd2.Parameters.Add("@Tk_cn", SqlDbType.Char, 16).Value = g_tk_cn;
               cmd2.Parameters.Add("@Ma_kh", SqlDbType.VarChar, 50).Value = g_ma_kh;
               // A null date Value throws on ToString, and the catch logs it.
               cmd2.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(_frmSearch.TxtStartDateTime.Value.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_frmSearch.TxtStartDateTime.Value);
               cmd2.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(_frmSearch.TxtEndDateTime.Value.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_frmSearch.TxtEndDateTime.Value);
               cmd2.Parameters.Add("@Tk_du", SqlDbType.Char, 16).Value = oBrowse.ActiveRecord.Cells["tk_du"].Value.ToString();
               cmd2.Parameters.Add("@Filter", SqlDbType.VarChar).Value = _frmSearch.GetFilter();

               FormBrowse frmShowDetail = new FormBrowse(SysObj, SysObj.ExcuteReader(cmd2).Tables[0].DefaultView,
                       GetTableShow(KindStyleReport, 1));

               frmShowDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

               if (M_LAN.Equals("V"))
                   frmShowDetail.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của Tk " + g_tk_cn + ", Kh " + g_ma_kh + " đối ứng với tk " + oBrowse.ActiveRecord.Cells["tk_du"].Value.ToString().Trim());
               else
                   frmShowDetail.frmBrw.Title = SysFunc.Cat_Dau("Details of the account arising " + _frmSearch.txtAccount.Text.Trim() + ", Customer " + ma_kh + " corresponding account " + oBrowse.ActiveRecord.Cells["tk_du"].Value.ToString().Trim());


               frmShowDetail.AddValueSummary(new string[] { "dien_giai" }, new string[] { M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" });
               frmShowDetail.AddTotalSummary(new string[] { "ps_no_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                  SummaryCalculator.Sum);
               frmShowDetail.AddTotalSummary(new string[] { "ps_co_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                   SummaryCalculator.Sum);

               frmShowDetail.AddTotalSummary(new string[] { "ps_no" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}",
                   SummaryCalculator.Sum);
               frmShowDetail.AddTotalSummary(new string[] { "ps_co" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}",
                   SummaryCalculator.Sum);

               frmShowDetail.frmBrw.LanguageID = "Arth1_1";
               frmShowDetail.ShowDialog();
           }
           catch (Exception ex)
           {
               SmErrorLib.ErrorLog.CatchMessage(ex);
           }
       }

        /// <summary>
        /// F7 preview. The grid and tbDetail go to DSCopyWithFilter before the preview, and
        /// ResetFilter runs after it, so the preview sees what that copy left in tbDetail. This
        /// method has no try block, so a failure propagates to the caller.
        /// </summary>
        private static void f(object s, EventArgs e)
        {
            // The report file comes from rep_file, and KindStyleReport chooses the report kind.
            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            report.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");


        }
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Sets the form's isFirstLoad flag to false and shows the form again without a new
            // ShowDialog.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Background priority makes the focus change run after the form has become visible and
            // rendered.
            _frmSearch.Dispatcher.BeginInvoke(new System.Action(() => { _frmSearch.txtAccount.IsFocus = true; }), System.Windows.Threading.DispatcherPriority.Background);
            // Every press adds one more Closing handler. From the first press on, closing the
            // search form only hides it while the grid is open; the Close at the end of the first
            // load closes it.
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler(delegate (object ss, System.ComponentModel.CancelEventArgs ee) 
            { 
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden; 
            });
            
        }

       /// <summary>
       /// A cbMauBaoCao2 value of "1" gives KindReport false, and so kind 2; any other value gives
       /// kind 1. This reruns CallGridVouchers as a refresh with the form's current values.
       /// </summary>
       private static void oBrowse_CTRL_R(object sender, EventArgs e)
       {
           bool KindReport = true;
           if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
               KindReport = false;

           // RowResult must be non-null; this method has no try block, so a null would propagate
           // from the key handler.
           CallGridVouchers(false, _frmSearch.txtAccount.Text.Trim(), _frmSearch.txtCustomer.Text.Trim(), _frmSearch.GetFilter(), _frmSearch.txtCustomer.RowResult["ten_kh"].ToString().Trim(), _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, KindReport);

       }


        #region Hàm phụ

        //1: mã và 2: tên
        public static string GetTableShow(int KindReport, int detail)
        {
            // For "V", kind 1 reads Vbrowse1 and kind 2 reads Vbrowse2; any other language reads
            // Ebrowse1 or Ebrowse2. Each value is split on '|': detail 0 takes the first part and
            // any other value the second. For example, "L1|L2" with detail 1 gives "L2". A kind
            // other than 1 or 2 returns "".
            string tableShow = string.Empty;
           
            // ToUpper makes "v" count as Vietnamese here, while the other checks in this class
            // compare M_LAN with "V" exactly.
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            // If the column holds no '|', a non-zero detail throws
                            // IndexOutOfRangeException here.
                            string[] MH_Vbrowse = CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (detail == 0) tableShow = MH_Vbrowse[0];
                            else tableShow = MH_Vbrowse[1];
                            break;
                        case 2:
                            string[] ML_Vbrowse = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (detail == 0) tableShow = ML_Vbrowse[0];
                            else tableShow = ML_Vbrowse[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] MH_Ebrowse = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (detail == 0) tableShow = MH_Ebrowse[0];
                            else tableShow = MH_Ebrowse[1];
                            break;
                        case 2:
                            string[] ML_Ebrowse = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (detail == 0) tableShow = ML_Ebrowse[0];
                            else tableShow = ML_Ebrowse[1];
                            break;
                    }
                    break;
            }
            return tableShow;
        }
        #endregion
    }
}
