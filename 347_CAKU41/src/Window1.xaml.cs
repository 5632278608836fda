/*
 * Runs a ledger report for one account and one loan contract over a date range. Run calls Show,
 * which loads the menu's command row and system options, builds the one-row header table and opens
 * the filter window held in the static loc. CallReport(true) runs the stored procedure, gathers
 * the header, balance, detail and customer tables into DsReport, and opens a browse with three
 * summary rows. Keys in the browse then act on that shared static state: Ctrl+R calls
 * CallReport(false) to rerun the same command, Ctrl+L shows the filter window again, and F7
 * previews DsReport. CallReport(false) depends on the command, dataset and browse that the first
 * call created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Windows.Threading;
using System.ComponentModel;
using JalroTra;

namespace CAKU41
{
    public class StartUp : StartupBase
    {

        /// <summary>
        /// Sets the shared namespace before anything reads it, then shows the report on a fresh
        /// instance, so the instance fields below belong to that new object and not to the one Run
        /// was called on.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "CAKU41";
            new StartUp().Show(StartupBase.Menu_Id);
        }

        private string FieldDetails = "";
        private string AdvanceFilter = "";
        /// <summary>
        /// Latest raw result of the stored procedure. Table 0 holds the balance totals and only its
        /// first row is read. Table 1 holds the detail lines shown in the browse.
        /// </summary>
        private static DataSet dsArso1t2;
        /// <summary>
        /// Dataset handed to the print preview. After a first call it holds tbInfo, tbDu and
        /// tbDetail, plus tbKh when the customer query returns a table.
        /// </summary>
        public static DataSet DsReport;
        public static DataRow drCommandInfo;
        public static DataTable dtInfo;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static string[] sFieldArrays;
        /// <summary>
        /// Kept between calls so that a refresh reuses the stored procedure name and only swaps its
        /// parameters.
        /// </summary>
        private static System.Data.SqlClient.SqlCommand cmdQuery;
        private string sIp_gia;
        private string sIp_gia_nt;
        private string sIp_tien;
        private string sIp_tien_nt;
        private string sIp_sl;
        private string sNum_separator;

        /// <summary>
        /// Numeric format strings passed to decimal.ToString for summary amounts, M_IP_TIEN for
        /// base-currency columns and M_IP_TIEN_NT for the _nt columns.
        /// </summary>
        private static string M_IP_TIEN;
        private static string M_IP_TIEN_NT;

        /// <summary>
        /// Report period, read from the filter window on every call and sent to the procedure as
        /// text.
        /// </summary>
        private static DateTime ngay_ct1, ngay_ct2;

        private void Show(string id)
        {
            // The command row looked up by menu id supplies rep_file, Parameter, bar and bar2,
            // store_proc and the four browse field lists used later.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, id);

            ReportID = drCommandInfo["rep_file"].ToString();

            M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            Ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");
            Language = StartupBase.SysObj.GetOption("M_LAN").ToString();

            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                // When hosted in a process named ZalnoVel, the shared application is left running
                // and only this report ends.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            else
            {
                // A blank Parameter falls back to "341", the same value the field starts with.
                Parameter = drCommandInfo["Parameter"].ToString().Trim(); if (Parameter == "") Parameter = "341";
                // Column order here must match the order of values in the Rows.Add call in
                // CallReport. ty_le and ngay_ms are text columns because they receive already
                // formatted strings.
                dtInfo = new DataTable("tbInfo");
                dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(System.DateTime)));
                dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(System.DateTime)));
                dtInfo.Columns.Add(new DataColumn("tk", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ten_tk", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ten_tk2", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ma_ku", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ten_ku", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ten_ku2", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("so_ku", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ngay_ku1", typeof(System.DateTime)));
                dtInfo.Columns.Add(new DataColumn("ty_le", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ngay_ms", typeof(string)));


                // Kept static so CallReport and the key handlers can read its inputs and show it
                // again.
                loc = new Arso1t2Loc();
                loc.DisplayLanguage = Language;
                loc.BindingSysObj = StartupBase.SysObj;

                // The options are cast straight to string, and any exception is swallowed, so a
                // failed read leaves these fields at their earlier values, which are null on the
                // first run.
                try
                {
                    sNum_separator = (string)StartupBase.SysObj.GetOption("M_NUM_SEPARATOR");
                    sIp_gia = (string)StartupBase.SysObj.GetOption("M_IP_GIA");
                    sIp_gia_nt = (string)StartupBase.SysObj.GetOption("M_IP_GIA_NT");
                    sIp_tien = (string)StartupBase.SysObj.GetOption("M_IP_TIEN");
                    sIp_tien_nt = (string) StartupBase.SysObj.GetOption("M_IP_TIEN_NT");
                    sIp_sl = (string)StartupBase.SysObj.GetOption("M_IP_SL");
                }
                catch (Exception)
                { }

                // The title uses bar when M_LAN is "V" and bar2 otherwise, passed through Cat_Dau
                // before display.
                loc.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
                LorlaNor.SysFunc.LoadIcon(loc);

                // If the filter dialog ends with a false result, the process shuts down unless it
                // is ZalnoVel.
                if (!loc.ShowDialog())
                {
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                }
            }
        }

        public static Arso1t2Loc loc;
        
        /// <summary>
        /// IsFirst true builds the header row, the report dataset and the browse, then blocks in
        /// the browse. IsFirst false reruns the stored command and swaps the balance and detail
        /// tables inside the browse already open.
        /// </summary>
        public static void CallReport(bool IsFirst)
        {
            DataTable dt;
            string sBrowseFields;

            if (IsFirst)
            {
                // Both dates are cast directly, so the filter window must hold dates here.
                ngay_ct1 = (DateTime)loc.M_NGAY_CT1;
                ngay_ct2 = (DateTime)loc.M_NGAY_CT2;
                string ngay_mat_sp = "";

                // The maturity date is optional. With no value the header keeps an empty string,
                // otherwise text such as 05-03-2024 in day-month-year order.
                if (loc.txtNgay_ms.Value != null && loc.txtNgay_ms.Value!=DBNull.Value)
                    ngay_mat_sp = ((DateTime)loc.txtNgay_ms.Value).ToString("dd-MM-yyyy");

                // SearchInit is called so that RowResult is filled before its columns are read.
                // The account lookup is only run when it has no result yet.
                loc.txtMaKu.SearchInit();
                if (loc.txtTk.RowResult == null) loc.txtTk.SearchInit();
                if (!IsFirst) dtInfo.Rows.Clear();
                // The rate is formatted with "#,0.00", so 7.5 becomes "7.50" and 1234.5 becomes
                // "1,234.50" under an English culture. ngay_ku1 goes through DateTime.Parse, so
                // the contract row must hold a value that parses as a date.
                dtInfo.Rows.Add((DateTime)loc.txtNgay_ct1.Value, (DateTime)loc.txtNgay_ct2.Value, loc.txtTk.Text.ToString().Trim(), loc.txtTk.RowResult["ten_tk"].ToString().Trim(), loc.txtTk.RowResult["ten_tk2"].ToString().Trim(), loc.txtMaKu.Text.ToString().Trim(), loc.txtMaKu.RowResult["ten_ku"].ToString().Trim(), loc.txtMaKu.RowResult["ten_ku2"].ToString().Trim(), loc.txtMaKu.RowResult["so_ku"].ToString().Trim(), DateTime.Parse(loc.txtMaKu.RowResult["ngay_ku1"].ToString()), string.Format("{0:#,0.00}",loc.txtMaKu.RowResult["lai_suat1"]), ngay_mat_sp);

                // A new dataset is built on every first call, and the header table is added to it
                // as tbInfo.
                DsReport = new DataSet();

                DsReport.Tables.Add(dtInfo);

                cmdQuery = new System.Data.SqlClient.SqlCommand(drCommandInfo["store_proc"].ToString());
                cmdQuery.CommandType = System.Data.CommandType.StoredProcedure;
                // Dates are sent as eight-digit text, year then month then day, with no
                // separators.
                cmdQuery.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", ngay_ct1);
                cmdQuery.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", ngay_ct2);
                // A % is appended to each code, so an empty box sends just "%" and a code A1 sends
                // "A1%".
                cmdQuery.Parameters.Add("@tk", SqlDbType.VarChar).Value = loc.txtTk.Text.ToString().Trim() + "%";
                cmdQuery.Parameters.Add("@ma_ku", SqlDbType.VarChar).Value = loc.txtMaKu.Text.ToString().Trim() + "%";
                cmdQuery.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.ToString().Trim() + "%";
               
                dsArso1t2 = StartupBase.SysObj.ExcuteReader(cmdQuery);

                // With fewer than two result tables, the first call ends the process unless it is
                // ZalnoVel, and returns without opening a browse.
                if (dsArso1t2 == null || dsArso1t2.Tables.Count < 2)
                {
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }

                DataTable dt_du;

                // The report gets copies under fixed names. The browse built below is bound to the
                // raw table 1 and not to this copy.
                dt_du = dsArso1t2.Tables[0].Copy(); dt_du.TableName = "tbDu";
                DsReport.Tables.Add(dt_du);

                DataTable dt1;

                dt1 = dsArso1t2.Tables[1].Copy(); dt1.TableName = "tbDetail";
                DsReport.Tables.Add(dt1);

                // Summary rows read dt.Rows[0], so table 0 needs at least one row.
                dt = dsArso1t2.Tables[0];

                // Looks up the contract's customer with "code - name" labels in both languages.
                // The contract code is sent trimmed and without %, so only an exact match is
                // found.
                string sqlkh = "SELECT u.ma_kh, RTRIM(u.ma_kh) + ' - ' + k.ten_kh as ten_kh, RTRIM(u.ma_kh) + ' - ' + k.ten_kh2 as ten_kh2 FROM dmkh k LEFT JOIN dmku u ON k.ma_kh = u.ma_kh WHERE u.ma_ku = @ma_ku";
                System.Data.SqlClient.SqlCommand cmdKh = new System.Data.SqlClient.SqlCommand(sqlkh);
                cmdKh.Parameters.Add("@ma_ku", SqlDbType.VarChar).Value = loc.txtMaKu.Text.Trim();

                DataSet dskh = StartupBase.SysObj.ExcuteReader(cmdKh);
                if (dskh != null && dskh.Tables.Count > 0)
                {
                    dskh.Tables[0].TableName = "tbKh";
                    // Only the first row's labels are uppercased, so "KH01 - abc" becomes "KH01 -
                    // ABC".
                    if (dskh.Tables[0].Rows.Count > 0)
                    {
                        dskh.Tables[0].Rows[0][1] = dskh.Tables[0].Rows[0][1].ToString().ToUpper();
                        dskh.Tables[0].Rows[0][2] = dskh.Tables[0].Rows[0][2].ToString().ToUpper();
                    }
                    // A copy is added because the table still belongs to dskh, and a DataTable can
                    // belong to only one DataSet at a time.
                    DsReport.Tables.Add(dskh.Tables[0].Copy());
                }

                // A value of 1 selects browse list 1 and three-column summaries. Any other value
                // selects list 2 and five columns that include the _nt amounts.
                KindStyleReport = Convert.ToInt16(loc.txtMau_bc.Value);

                if (StartupBase.M_LAN.Equals("V"))
                {
                    if (KindStyleReport == 1)
                        sBrowseFields = drCommandInfo["Vbrowse1"].ToString();
                    else
                        sBrowseFields = drCommandInfo["Vbrowse2"].ToString();
                }
                else
                {
                    if (KindStyleReport == 1)
                        sBrowseFields = drCommandInfo["Ebrowse1"].ToString();
                    else
                        sBrowseFields = drCommandInfo["Ebrowse2"].ToString();
                }

                // The browse shows the raw detail table from the procedure result.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, dsArso1t2.Tables[1].DefaultView, sBrowseFields);

                // F7 previews the report, Ctrl+R reruns the query and Ctrl+L reopens the filter
                // window. Ctrl+L is wired through the GridKeyUp_CTRL_R delegate type.
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(_browser_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = Language;
                if (StartupBase.M_LAN.Equals("V"))
                {
                    // The title reads like "report: Tk 131, khe uoc KU01 - name", built from the
                    // command bar text, both codes and the contract name label.
                    oBrowse.frmBrw.Title = string.Format(
                       "{0}: Tk {1}, khe uoc {2} - {3}"
                      , LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar"].ToString())
                      , loc.txtTk.Text.Trim()
                      , loc.txtMaKu.Text.Trim()
                      , LorlaNor.SysFunc.Cat_Dau(loc.lblTenKu.Text));
                }
                else
                {
                    oBrowse.frmBrw.Title = string.Format(
                       "{0}: Account {1}, loan contract {2} - {3}"
                      , LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString())
                      , loc.txtTk.Text.Trim()
                      , loc.txtMaKu.Text.Trim()
                      , LorlaNor.SysFunc.Cat_Dau(loc.lblTenKu.Text));
                }
            }
            else
            {
                // This refresh path relies on cmdQuery, DsReport and oBrowse from the first call.
                // Its key handler is only attached there.
                ngay_ct1 = (DateTime)loc.M_NGAY_CT1;
                ngay_ct2 = (DateTime)loc.M_NGAY_CT2;

                // The parameters are cleared first because adding a name that already exists would
                // give the command duplicate parameters.
                cmdQuery.Parameters.Clear();
                cmdQuery.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", ngay_ct1);
                cmdQuery.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", ngay_ct2);
                cmdQuery.Parameters.Add("@tk", SqlDbType.VarChar).Value = loc.txtTk.Text.ToString().Trim() + "%";
                cmdQuery.Parameters.Add("@ma_ku", SqlDbType.VarChar).Value = loc.txtMaKu.Text.ToString().Trim() + "%";
                cmdQuery.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.ToString().Trim() + "%";

                dsArso1t2 = StartupBase.SysObj.ExcuteReader(cmdQuery);

                // Fewer than two tables leave the current report data and browse as they are.
                if (dsArso1t2 == null || dsArso1t2.Tables.Count < 2)
                    return;

                // Old tables are removed by name so that the new copies can take the same names.
                // tbInfo and tbKh stay as the first call built them.
                DsReport.Tables.Remove("tbDetail");
                DsReport.Tables.Remove("tbDu");



                DataTable dt1;
                DataTable dt_du;

                dt_du = dsArso1t2.Tables[0].Copy(); dt_du.TableName = "tbDu";
                DsReport.Tables.Add(dt_du);

                dt1 = dsArso1t2.Tables[1].Copy(); dt1.TableName = "tbDetail";
                DsReport.Tables.Add(dt1);

                dt = dsArso1t2.Tables[0];


                // The grid is rebound to the new detail copy. Old summary definitions are cleared
                // so that the summary rows added below replace the earlier ones instead of piling
                // up.
                oBrowse.DataGrid.DataSource = dt1.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.SetActiveRecord();

                // The Edit button is enabled only when the new detail table has rows.
                if (dt1.Rows.Count > 0)
                {
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = true;
                }
                else
                {
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = false;
                }

                oBrowse.frmBrw.DisplayLanguage = Language;
                if (StartupBase.M_LAN.Equals("V"))
                {
                    oBrowse.frmBrw.Title = string.Format(
                       "{0}: Tk {1}, khe uoc {2} - {3}"
                      , LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar"].ToString())
                      , loc.txtTk.Text.Trim()
                      , loc.txtMaKu.Text.Trim()
                      , LorlaNor.SysFunc.Cat_Dau(loc.lblTenKu.Text));
                }
                else
                {
                    oBrowse.frmBrw.Title = string.Format(
                       "{0}: Account {1}, loan contract {2} - {3}"
                      , LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString())
                      , loc.txtTk.Text.Trim()
                      , loc.txtMaKu.Text.Trim()
                      , LorlaNor.SysFunc.Cat_Dau(loc.lblTenKu.Text));
                }
            }

            // Adds three summary rows: opening balance, period totals and closing balance. The
            // label says debit when the debit amount is above 0, else credit when the credit
            // amount is above 0, else neither. For example, no_dau 0 and co_dau 500 give "Opening
            // credit balance:".
            if (KindStyleReport == 1)
            {
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { StartupBase.M_LAN.Equals("V") ? "Số dư " + (DecimalTryParse(dt.Rows[0]["no_dau"].ToString()) > 0 ? "nợ " : DecimalTryParse(dt.Rows[0]["co_dau"].ToString()) > 0 ? "có " : "") + "đầu kỳ:" : "Opening " + (DecimalTryParse(dt.Rows[0]["no_dau"].ToString()) > 0 ? "debit " : DecimalTryParse(dt.Rows[0]["co_dau"].ToString()) > 0 ? "credit " : "") + "balance:", DecimalTryParse(dt.Rows[0]["no_dau"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dt.Rows[0]["co_dau"].ToString()).ToString(M_IP_TIEN) });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { StartupBase.M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ:" : "Total arising amount: ", DecimalTryParse(dt.Rows[0]["ps_no"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dt.Rows[0]["ps_co"].ToString()).ToString(M_IP_TIEN) });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { StartupBase.M_LAN.Equals("V") ? "Số dư " + (DecimalTryParse(dt.Rows[0]["no_cuoi"].ToString()) > 0 ? "nợ " : DecimalTryParse(dt.Rows[0]["co_cuoi"].ToString()) > 0 ? "có " : "") + "cuối kỳ:" : "Closing " + (DecimalTryParse(dt.Rows[0]["no_cuoi"].ToString()) > 0 ? "debit " : DecimalTryParse(dt.Rows[0]["co_cuoi"].ToString()) > 0 ? "credit " : "") + "balance:", DecimalTryParse(dt.Rows[0]["no_cuoi"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dt.Rows[0]["co_cuoi"].ToString()).ToString(M_IP_TIEN) });
            }
            else
            {
                // Same three rows, with foreign-currency columns added and formatted with
                // M_IP_TIEN_NT.
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { StartupBase.M_LAN.Equals("V") ? "Số dư " + (DecimalTryParse(dt.Rows[0]["no_dau"].ToString()) > 0 ? "nợ " : DecimalTryParse(dt.Rows[0]["co_dau"].ToString()) > 0 ? "có " : "") + "đầu kỳ:" : "Opening " + (DecimalTryParse(dt.Rows[0]["no_dau"].ToString()) > 0 ? "debit " : DecimalTryParse(dt.Rows[0]["co_dau"].ToString()) > 0 ? "credit " : "") + "balance:", DecimalTryParse(dt.Rows[0]["no_dau"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dt.Rows[0]["co_dau"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dt.Rows[0]["no_dau_nt"].ToString()).ToString(M_IP_TIEN_NT), DecimalTryParse(dt.Rows[0]["co_dau_nt"].ToString()).ToString(M_IP_TIEN_NT) });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { StartupBase.M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ:" : "Total arising amount: ", DecimalTryParse(dt.Rows[0]["ps_no"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dt.Rows[0]["ps_co"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dt.Rows[0]["ps_no_nt"].ToString()).ToString(M_IP_TIEN_NT), DecimalTryParse(dt.Rows[0]["ps_co_nt"].ToString()).ToString(M_IP_TIEN_NT) });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { StartupBase.M_LAN.Equals("V") ? "Số dư " + (DecimalTryParse(dt.Rows[0]["no_cuoi"].ToString()) > 0 ? "nợ " : DecimalTryParse(dt.Rows[0]["co_cuoi"].ToString()) > 0 ? "có " : "") + "cuối kỳ:" : "Closing " + (DecimalTryParse(dt.Rows[0]["no_cuoi"].ToString()) > 0 ? "debit " : DecimalTryParse(dt.Rows[0]["co_cuoi"].ToString()) > 0 ? "credit " : "") + "balance:", DecimalTryParse(dt.Rows[0]["no_cuoi"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dt.Rows[0]["co_cuoi"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dt.Rows[0]["no_cuoi_nt"].ToString()).ToString(M_IP_TIEN_NT), DecimalTryParse(dt.Rows[0]["co_cuoi_nt"].ToString()).ToString(M_IP_TIEN_NT) });
            }
            // Only the first call opens the browse. Refreshes update the window already shown, and
            // closing it ends the report unless hosted in ZalnoVel.
            if (IsFirst)
            {
                // The language id is set before ShowDialog, which blocks until the browse closes,
                // so the shutdown check runs only after the user leaves the browse.
                oBrowse.frmBrw.LanguageID = "CAKU41_2";
                oBrowse.ShowDialog();
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Shows the hidden filter window again. Its Closing handler cancels the close and hides
        /// the window instead, so loc and its inputs survive for the next Ctrl+R.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;

            loc.Visibility = Visibility.Visible;
            // Focus is set at Background priority so it runs after the window has become visible.
            loc.Dispatcher.BeginInvoke(new Action(() => { loc.txtTk.IsFocus = true; }), DispatcherPriority.Background);

            loc.Closing += new CancelEventHandler((object ss, CancelEventArgs ee) =>
            {
                ee.Cancel = true;
                
                loc.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Returns 0 for null or for text that does not parse in the current culture. A DBNull
        /// column gives empty text and therefore 0, while "12.5" gives 12.5 under an English
        /// culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal d_value = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out d_value);

            return d_value;
        }

        /// <summary>
        /// Reruns the query with the current filter inputs and updates the open browse.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false);
        }

        /// <summary>
        /// Holds -1 until the first CallReport reads the report style from the filter window.
        /// </summary>
        private static int KindStyleReport = -1;

        public static string Ma_nt0 = "VND";
        public static string Language = "V";

        public static string ReportID = "";
        public static string ReportGroup = "";
        public static string Kieu_in = "2";
        public static string Parameter = "341";

        /// <summary>
        /// Builds the report from rep_file and the current style. DsReport is passed by ref
        /// together with the browse grid and the name tbDetail before previewing, so the call may
        /// change or replace the dataset that is shown.
        /// </summary>
        private static void _browser_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager report = new SmReport.ReportManager(StartupBase.SysObj, drCommandInfo["rep_file"].ToString(), KindStyleReport);
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DsReport, "tbDetail");
            report.Preview(DsReport);
        }
    }
}
