/*
 * Runs one ledger report for a single account, driven by the command row for the current menu
 * code. Run reads currency, formatting and date settings from the shared system object and opens
 * the filter form. CallReport runs the stored procedure for the chosen account, dates and unit
 * code. It fills the grid and the report dataset, then adds opening, period-total and closing
 * balance rows. The browse window's keys lead back into this class: Ctrl+L reopens the filter,
 * Ctrl+R reruns the query, F5 opens the vouchers behind a row and F7 previews the printed report.
 * All of them share the static fields, so CallReport with isFirstLoad true must run before any of
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Windows.Threading;
using SmReport;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SysLib;
using LorlaNor.SM.SMFormBrowse;
using LorlaNor;
using LordeVik;

namespace Glgsso4
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Dataset handed to the report preview, holding the tables tableInfo, tableDetail and
        /// tabledk_tk_ck, each a copy of the latest query result.
        /// </summary>
        static public DataSet dsGlgsso4 = new DataSet();
        public static DataRow CommandInfo = null;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// Report style chosen in the filter, kept so that refresh, detail and print use the same
        /// column layout and report template.
        /// </summary>
        static private int KindStyleReport = -1;
        public static string TableList = "v_GLGSSO4";
        public static string Title = "";
        static private SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Latest stored-procedure result; the browse grid is bound to its first table, so rows in
        /// the grid and in dsGlgsso4's tableDetail come from the same query.
        /// </summary>
        static private DataSet dstmp = new DataSet();
        static private FrmFilter _Form = null;
        static private FormBrowse oBrowse = null;
        public static DateTime M_NGAY_MS;
        /// <summary>
        /// Stored procedure name from the command row; Detail calls the same name with "_Detail"
        /// appended.
        /// </summary>
        static string strstore = "";
        /// <summary>
        /// M_NGAY_MS is only set when the system variable holds a non-blank value, otherwise it
        /// keeps DateTime's default. If no command row exists for Menu_Id the filter is never
        /// shown, and the process exits either way once the modal filter dialog returns.
        /// </summary>
        public override void Run()
        {
            Namespace = "Glgsso4";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            if ((SysObj.GetSysVar("M_NGAY_MS") != null) && (SysObj.GetSysVar("M_NGAY_MS").ToString().Trim() != "")) M_NGAY_MS = (DateTime)SysObj.GetSysVar("M_NGAY_MS");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            if (CommandInfo != null)
            {
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                // Any language code other than "V" uses the second title column.
                if (M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());

                _Form = new FrmFilter();
                _Form.Title = Title;
                _Form.ShowDialog();
            }
            Environment.Exit(0);
        }
        /// <summary>
        /// Builds a one-row table of report header values. Every value is set as a column
        /// DefaultValue, so the single NewRow added at the end picks them all up without assigning
        /// fields one by one. It reads ten_tk2 from the filter form's account lookup, so _Form must
        /// already exist.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, object ngay_ms)
        {
            DataTable dt = new DataTable();
            dt.TableName = "tableInfo";
            DataColumn dc = new DataColumn("M_ma_nt0", typeof(string));
            dc.DefaultValue = M_ma_nt0;
            dt.Columns.Add(dc);

            dc = new DataColumn("M_IP_TIEN", typeof(string));
            dc.DefaultValue = M_IP_TIEN;
            dt.Columns.Add(dc);

            dc = new DataColumn("M_IP_TIEN_NT", typeof(string));
            dc.DefaultValue = M_IP_TIEN_NT;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct1", typeof(DateTime));
            dc.DefaultValue = tu_ngay;
            dt.Columns.Add(dc);


            dc = new DataColumn("ngay_ct2", typeof(DateTime));
            dc.DefaultValue = den_ngay;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ms", typeof(DateTime));
            dc.DefaultValue = ngay_ms;
            dt.Columns.Add(dc);

            dc = new DataColumn("tk", typeof(string));
            dc.DefaultValue = tk;
            dt.Columns.Add(dc);

            dc = new DataColumn("ten_tk", typeof(string));
            dc.DefaultValue = ten_tk;
            dt.Columns.Add(dc);

            dc = new DataColumn("ten_tk2", typeof(string));
            dc.DefaultValue = _Form.txttk.RowResult["ten_tk2"].ToString().Trim();
            dt.Columns.Add(dc);
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);

            return dt;
        }
        /// <summary>
        /// Runs the account query and shows or refreshes the browse. With isFirstLoad it builds the
        /// dataset and the browse window, wires the key handlers and shows the window modally.
        /// Otherwise it swaps in fresh tables and rebuilds the grid layout and sums in the open
        /// window. Errors of any kind are passed to ErrorLog rather than thrown.
        /// </summary>
        public static void CallReport(bool isFirstLoad, string tk, string ten_tk, object tu_ngay, object den_ngay, int mau_bc, object ngay_ms, string ma_dvcs)
        {
            strstore = CommandInfo["store_proc"].ToString();
            string tableShow = GetTableShow(mau_bc, false);
            KindStyleReport = mau_bc;
            try
            {
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                if (M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());

                // A new command is built on every call, so the account in @tk always follows the
                // tk argument, even on refresh.
                cmd = new SqlCommand();
                cmd.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2,@ma_dvcs";
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

                if (isFirstLoad)
                {
                    dstmp = SysObj.ExcuteReader(cmd);
                    if ((dstmp != null) && (dstmp.Tables.Count > 0))
                    {
                        // The procedure returns the detail rows first and the balance row second;
                        // both are renamed so the rest of the class can find them by name.
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tabledk_tk_ck";
                        dsGlgsso4.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ngay_ms).Copy());
                        dsGlgsso4.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        dsGlgsso4.Tables.Add(dstmp.Tables["tabledk_tk_ck"].Copy());

                        // The grid shows the first query table itself, not the copy kept in
                        // dsGlgsso4.
                        oBrowse = new FormBrowse(SysObj, dstmp.Tables["tableDetail"].DefaultView, tableShow);
                        oBrowse.F7 += oBrowse_F7;
                        oBrowse.F5 += oBrowse_F5;
                        oBrowse.CTRL_R += oBrowse_CTRL_R;
                        oBrowse.CTRL_L += oBrowse_CTRL_L;

                        ToolBarButton btn = new ToolBarButton();
                        btn.Text = "Màn hình lọc";
                        btn.Name = "btnFilter";
                        btn.ToolTip = "CTRL_L";
                        btn.ImagePath = @"Images\Filter.png";
                        btn.BorderBrush = null;
                        btn.Click += new RoutedEventHandler(oBrowse_CTRL_L);

                        // The filter button is added at position 1 of the report toolbar, next to
                        // the first button already there.
                        ToolBar tb = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                        if (tb != null)
                        {                            
                            tb.Items.Insert(1, btn);
                        }
                        object lvobj1 = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                        if (lvobj1 != null)
                        {
                            ToolBar tb1 = lvobj1 as ToolBar;
                            (tb1.Items[1] as Control).Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    // On refresh nothing runs unless a first load has already created both
                    // datasets.
                    if ((dsGlgsso4 == null) || (dstmp == null)) return;
                    if (dstmp.Tables.Contains("tableDetail"))
                        dstmp.Tables.Remove("tableDetail");
                    if (dstmp.Tables.Contains("tabledk_tk_ck"))
                        dstmp.Tables.Remove("tabledk_tk_ck");
                    cmd.Parameters["@ngay_ct1"].Value = tu_ngay;
                    cmd.Parameters["@ngay_ct2"].Value = den_ngay;
                    cmd.Parameters["@ma_dvcs"].Value = ma_dvcs;
                    dstmp = SysObj.ExcuteReader(cmd);
                    if ((dstmp != null) && (dstmp.Tables.Count > 0))
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tabledk_tk_ck";
                        // Old copies are removed before the new ones are added, because a DataSet
                        // cannot hold two tables with the same name.
                        dsGlgsso4.Tables.Remove("tableDetail");
                        dsGlgsso4.Tables.Remove("tabledk_tk_ck");
                        dsGlgsso4.Tables.Remove("tableInfo");
                        dsGlgsso4.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ngay_ms).Copy());
                        dsGlgsso4.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        dsGlgsso4.Tables.Add(dstmp.Tables["tabledk_tk_ck"].Copy());

                        // The field layout and sum fields are rebuilt from the new table so the
                        // grid columns match the refreshed data.
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        FieldLayout frmGrid = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, dstmp.Tables[0]);
                        oBrowse.DataGrid.FieldLayouts.Add(frmGrid);

                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);

                        oBrowse.DataGrid.DataSource = dstmp.Tables[0].DefaultView;

                        // Old summary definitions are cleared before the sums are rebuilt, so they
                        // are not added twice after a refresh.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();

                        oBrowse.SetActiveRecord();
                    }
                }

                // Default labels for the three balance summary rows; the opening and closing ones
                // may be made more specific below.
                string no_dk_tu = M_LAN == "V" ? "Số dư đầu kỳ:" : "Opening balance:";
                string tong_ps = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:";
                string no_dk_den = M_LAN == "V" ? "Số dư cuối kỳ:" : "Closing balance:";

                if ((dstmp.Tables["tabledk_tk_ck"].Rows.Count > 0))
                {
                    decimal no_dk = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["no_dk"]);
                    decimal co_dk = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["co_dk"]);
                    decimal no_dk_nt = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["no_dk_nt"]);
                    decimal co_dk_nt = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["co_dk_nt"]);

                    // An opening balance is labelled debit when the debit side is non-zero and the
                    // credit side zero, in either base or foreign currency. For example no_dk 500
                    // and co_dk 0 gives "Opening debit balance:". If both sides are zero or both
                    // non-zero, the generic label stays.
                    if ((no_dk != 0 && co_dk == 0) || (no_dk_nt != 0 && co_dk_nt == 0)) no_dk_tu = M_LAN == "V" ? "Số dư nợ đầu kỳ:" : "Opening debit balance:";
                    else if ((no_dk == 0 && co_dk != 0) || (no_dk_nt == 0 && co_dk_nt != 0)) no_dk_tu = M_LAN == "V" ? "Số dư có đầu kỳ:" : "Opening credit balance:";

                    decimal no_ck = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["no_ck"]);
                    decimal co_ck = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["co_ck"]);
                    decimal no_ck_nt = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["no_ck_nt"]);
                    decimal co_ck_nt = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["co_ck_nt"]);

                    // Same rule for the closing balance, using the no_ck/co_ck pair and its
                    // foreign-currency pair.
                    if ((no_ck != 0 && co_ck == 0) || (no_ck_nt != 0 && co_ck_nt == 0)) no_dk_den = M_LAN == "V" ? "Số dư nợ cuối kỳ:" : "Closing debit balance:";
                    else if ((no_ck == 0 && co_ck != 0) || (no_ck_nt == 0 && co_ck_nt != 0)) no_dk_den = M_LAN == "V" ? "Số dư có cuối kỳ:" : "Closing credit balance:";

                    decimal ps_no = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["ps_no"]);
                    decimal ps_co = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["ps_co"]);
                    decimal ps_no_nt = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["ps_no_nt"]);
                    decimal ps_co_nt = DecimalTryParse(dstmp.Tables["tabledk_tk_ck"].Rows[0]["ps_co_nt"]);


                    // Three summary rows follow: opening, period total and closing. The label goes
                    // in the account-name column for the current language, and amounts are
                    // formatted with the base or foreign-currency number format.
                    oBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk_du" : "ten_tk_du2", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                          new string[] { no_dk_tu, no_dk.ToString(M_IP_TIEN), co_dk.ToString(M_IP_TIEN), 
                                                       no_dk_nt.ToString(M_IP_TIEN_NT), co_dk_nt.ToString(M_IP_TIEN_NT)});

                    oBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk_du" : "ten_tk_du2", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                         new string[] { tong_ps, ps_no.ToString(M_IP_TIEN), ps_co.ToString(M_IP_TIEN), 
                                                      ps_no_nt.ToString(M_IP_TIEN_NT), ps_co_nt.ToString(M_IP_TIEN_NT)});

                    oBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk_du" : "ten_tk_du2", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                         new string[] { no_dk_den, no_ck.ToString(M_IP_TIEN), co_ck.ToString(M_IP_TIEN), 
                                                      no_ck_nt.ToString(M_IP_TIEN_NT), co_ck_nt.ToString(M_IP_TIEN_NT)});
                }
                else
                {
                    // Without a balance row only the three labels are shown, with no amounts.
                    oBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk_du" : "ten_tk_du2" },
                        new string[] { no_dk_tu });

                    oBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk_du" : "ten_tk_du2" },
                        new string[] { tong_ps });

                    oBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk_du" : "ten_tk_du2" },
                        new string[] { no_dk_den });
                }

                (oBrowse.frmBrw as Window).Title = Title + ": Tk " + tk;
                // The filter form is closed only after the modal browse window returns, which
                // happens only on the first load.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Glgsso4Browse";
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the filter form again in refresh mode. Focus moves to the account box at
        /// background priority, so it happens once the form is visible and laid out. Closing is
        /// cancelled and turned into hiding, which keeps the form and its values for the next
        /// refresh.
        /// </summary>
        static private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            StartUp._Form.isFirstLoad = false;
            StartUp._Form.Visibility = Visibility.Visible;
            StartUp._Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                StartUp._Form.txttk.IsFocus = true;
            }), DispatcherPriority.Background);
            _Form.Closing += delegate(object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                StartUp._Form.Visibility = Visibility.Hidden;
            };
        }
        /// <summary>
        /// Reruns the query with the filter form's current values and the report style kept from
        /// the first load.
        /// </summary>
        static private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, _Form.txttk.Text.Trim(), _Form.tblten_tk.Text.Trim(),
              _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, KindStyleReport, _Form.txtngay_ms.Value,
              _Form.txtMaDVCS.Text.Trim());
        }
        static private void oBrowse_F5(object sender, EventArgs e)
        {
            Detail();
        }
        /// <summary>
        /// Opens a read-only list of the source vouchers behind the active grid row. The row is
        /// found by its data item index in dsGlgsso4's tableDetail, which holds a copy of the rows
        /// the grid shows. The account comes from the filter form and the contra account from the
        /// row. Nothing happens if no row is active.
        /// </summary>
        static private void Detail()
        {
            if (oBrowse.ActiveRecord == null) return;
            DataRecord dr = oBrowse.ActiveRecord;
            int index = dr.DataItemIndex;
            string stt_ctgs = dsGlgsso4.Tables["tableDetail"].Rows[index]["stt_ctgs"].ToString();
            string so_lo = dsGlgsso4.Tables["tableDetail"].Rows[index]["so_lo"].ToString();
            string tk = _Form.txttk.Text.Trim();
            string tk_du = dsGlgsso4.Tables["tableDetail"].Rows[index]["tk_du"].ToString().Trim();

            DateTime ngay_ct = (DateTime)dsGlgsso4.Tables["tableDetail"].Rows[index]["ngay_ct"];

            DataTable tb = ListFunc.GetSqlTableFieldList(SysObj, "ct00");
            int so_lo_length = ListFunc.GetLengthColumn(tb, "so_lo");

            // Detail windows use the second part of the browse column setting.
            string tableShow = GetTableShow(KindStyleReport, true);
            try
            {
                SqlCommand cmd = new SqlCommand("EXEC @store @stt_ctgs, @ngay_ct, @tk, @tk_du,@ma_dvcs");
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore + "_Detail";
                cmd.Parameters.Add("@stt_ctgs", SqlDbType.VarChar).Value = stt_ctgs;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = ngay_ct;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = tk_du;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = _Form.txtMaDVCS.Text.Trim();

                DataSet ds = SysObj.ExcuteReader(cmd);
                if ((ds != null) && (ds.Tables.Count > 0))
                {
                    FormBrowse ob = new FormBrowse(SysObj, ds.Tables[0].DefaultView, tableShow);

                    // Esc closes the detail window, and editing is turned off for its grid.
                    ob.frmBrw.EscToClose = true;
                    ob.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    ob.frmBrw.Title = "Bang tong hop chung tu goc cua CTGS so " + so_lo.Trim() + " .Tk no/co = " + tk + '/' + tk_du;
                    if (M_LAN != "V") ob.frmBrw.Title = "Detail of " + so_lo.Trim() + " . Account = " + tk + '/' + tk_du;
                    ob.AddValueSummary(new string[] { "so_ct" }, new string[] { M_LAN == "V" ? "Tổng cộng:" : "Total:" });

                    ob.frmBrw.LanguageID = "Glgsso4Detail";
                    ob.ShowDialog();


                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        static private void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        /// <summary>
        /// Copies the grid's filtered rows into dsGlgsso4 and appends one empty row. It then fills
        /// the running-balance columns: row 0 gets zeros, and each later row gets the previous
        /// row's running value plus the previous row's amount. For example ps_no of 100 and 50
        /// gives idu_no 0, 100, 150, where 150 lands in the appended row as the total. The filter
        /// is reset after the preview.
        /// </summary>
        static private void Print()
        {
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGlgsso4, "tableDetail");
            DataRow dr = dsGlgsso4.Tables["tableDetail"].NewRow();
            dsGlgsso4.Tables["tableDetail"].Rows.Add(dr);
            for (int i = 0; i < dsGlgsso4.Tables["tableDetail"].Rows.Count; i++)
            {
                if (i == 0)
                {
                    dsGlgsso4.Tables["tableDetail"].Rows[i]["idu_no"] = 0;
                    dsGlgsso4.Tables["tableDetail"].Rows[i]["idu_co"] = 0;
                    dsGlgsso4.Tables["tableDetail"].Rows[i]["idu_no_nt"] = 0;
                    dsGlgsso4.Tables["tableDetail"].Rows[i]["idu_co_nt"] = 0;
                }
                else
                {
                    dsGlgsso4.Tables["tableDetail"].Rows[i]["idu_no"] = (decimal)dsGlgsso4.Tables["tableDetail"].Rows[i - 1]["idu_no"] + (decimal)dsGlgsso4.Tables["tableDetail"].Rows[i - 1]["ps_no"];
                    dsGlgsso4.Tables["tableDetail"].Rows[i]["idu_co"] = (decimal)dsGlgsso4.Tables["tableDetail"].Rows[i - 1]["idu_co"] + (decimal)dsGlgsso4.Tables["tableDetail"].Rows[i - 1]["ps_co"];
                    dsGlgsso4.Tables["tableDetail"].Rows[i]["idu_no_nt"] = (decimal)dsGlgsso4.Tables["tableDetail"].Rows[i - 1]["idu_no_nt"] + (decimal)dsGlgsso4.Tables["tableDetail"].Rows[i - 1]["ps_no_nt"];
                    dsGlgsso4.Tables["tableDetail"].Rows[i]["idu_co_nt"] = (decimal)dsGlgsso4.Tables["tableDetail"].Rows[i - 1]["idu_co_nt"] + (decimal)dsGlgsso4.Tables["tableDetail"].Rows[i - 1]["ps_co_nt"];                    
                }
            }
            rpt.Preview(dsGlgsso4);

            SysFunc.ResetFilter(ref dsGlgsso4, "tableDetail");
        }
        /// <summary>
        /// Picks the browse column setting from the command row: Vbrowse1 or Vbrowse2 for language
        /// "V", otherwise Ebrowse1 or Ebrowse2, with style 0 or 1 choosing the first or second
        /// column. The value is split on '|'. The main browse uses the part before the bar and the
        /// detail window the part after it, so "a|b" gives "a" for the list and "b" for details.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string val = string.Empty;
            char[] delimiterChars = { '|' };
            string[] words = null;

            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            words = CommandInfo["Vbrowse1"].ToString().Split(delimiterChars);
                            break;
                        case 1:
                            words = CommandInfo["Vbrowse2"].ToString().Split(delimiterChars);
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            words = CommandInfo["Ebrowse1"].ToString().Split(delimiterChars);
                            break;
                        case 1:
                            words = CommandInfo["Ebrowse2"].ToString().Split(delimiterChars);
                            break;
                    }
                    break;
            }

            if (!isDetail) val = words[0];
            else val = words[1];

            return val;
        }

        /// <summary>
        /// Returns 0 for null or for any value whose text does not parse as a decimal, so a missing
        /// balance shows as zero.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal dTemp = 0;
            if (value != null) decimal.TryParse(value.ToString(), out dTemp);
            return dTemp;
        }
    }
}
