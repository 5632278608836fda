/*
 * Runs a customer receivables comparison report. Run loads the command row and system options into
 * static fields, shows the search form FrmLoc modally, and then shuts the application down.
 * CallGridVouchers runs the stored procedure named in that command row. It keeps the two result
 * tables in DataSourceReport as tbDetail and tbTotalBalance, and shows tbDetail in a FormBrowse
 * grid with opening, period and closing balance summary rows. Only a call with isFirstLoad true
 * creates the shared SqlCommand and grid, so it must come first. Grid keys drive the rest: CTRL_L
 * shows the search form again, CTRL_R reloads with its values, and F7 previews a report.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using ARSO2M.Properties;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.SMFormBrowse;
using SmReport;
using Form = JalroTra.Form;

namespace ARSO2M
{
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// The one search form instance, shared by Run, CallGridVouchers and the key handlers;
        /// CTRL_L hides it instead of letting it close, so CTRL_R can still read its fields.
        /// </summary>
        private static FrmLoc _frmSearch;
        
        /// <summary>
        /// Created only on a first load and reused by every reload and key handler after that.
        /// </summary>
        private static FormBrowse oBrowse;
        /// <summary>
        /// Read once in Run; later supplies the procedure name, the caption columns bar and bar2,
        /// the browse column sets and the report file.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Holds the current tbDetail and tbTotalBalance tables under those names for the F7
        /// report; each reload swaps them out.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Stays -1 until the first CallGridVouchers, which sets it to 1 or 2; F7 passes it to
        /// ReportManager.
        /// </summary>
        private static int KindStyleReport = -1;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;

        public override void Run()
        {
            // Set before anything else, since Namespace belongs to StartupBase.
            Namespace = "ARSO2M";
            try
            {
                // Without command info nothing can be queried. The application is shut down here
                // only when it is not hosted inside the ZalnoVel process.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(2250, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();

                    return;
                }

                // These options and the sysvar are read before the search form opens; the cast to
                // DateTime throws if M_NGAY_KY1 holds another type, and the catch below logs it.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime) SysObj.GetSysVar("M_NGAY_KY1");
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                
                // When M_LAN is "V" the title comes from the bar column of the command row,
                // otherwise from bar2.
                _frmSearch = new FrmLoc
                                 {
                                     Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()))
                                 };

                // Blocks until the search form closes; the Shutdown below then ends the
                // application, whether the dialog returned normally or an exception was logged.
                _frmSearch.ShowDialog();
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, e.g. O'Hara
        /// becomes O''Hara; null is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Built on the first load with its three parameters and reused afterwards; a call with
        /// isFirstLoad false before any first load finds it null, and the resulting exception is
        /// only logged.
        /// </summary>
        private static SqlCommand cmd;
        public static void CallGridVouchers(bool isFirstLoad, string tk_cn, string ma_kh, string ten_kh, string ma_dvcs, object StartDate,
                                                             object EndDate, bool KindReport)
        {
            try
            {
                string dieu_kien = string.Empty;
                // Example: tk_cn "131", ma_kh "KH01" and a blank ma_dvcs give "  ma_kh LIKE 'KH01'
                // AND tk LIKE '131%'", so the account matches as a prefix while the customer code
                // has no trailing wildcard.
                dieu_kien = "  ma_kh LIKE '" + EscapeSql(ma_kh) + "' AND tk LIKE '" + EscapeSql(tk_cn) + "%'";
                // A unit filter is appended, again as a prefix match, only when ma_dvcs is not
                // blank after trimming.
                if (!string.IsNullOrEmpty(ma_dvcs.ToString().Trim()))
                {
                    dieu_kien += " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                }
                // true maps to 1 and false to 2; GetTableShow uses this number to pick the browse
                // column set, and F7 later passes it to ReportManager.
                KindStyleReport = KindReport == true ? 1 : 2;
                string tableShow = GetTableShow(KindStyleReport);
                DataTable tbTotalBalance;
                DataTable dtbl;
                if (isFirstLoad)
                {
                    // The procedure name comes from the command row, and the three parameters are
                    // passed by position in the order dates, then condition.
                    cmd = new SqlCommand {CommandText = "Exec " + CommandInfo["store_proc"] + " @tungay, @denngay, @condition"};
                    // A value whose text is empty is sent as an empty string; otherwise it is cast
                    // to DateTime and sent as eight digits in yyyyMMdd order with no separators.
                    cmd.Parameters.Add("@tungay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) == true ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@denngay", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) == true ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = dieu_kien;
                    // The procedure is expected to return at least two result sets: the first
                    // holds the voucher rows and the second the balance row read below.
                    DataSet dataSet = SysObj.ExcuteReader(cmd);
                    tbTotalBalance = dataSet.Tables[0];
                    dtbl = dataSet.Tables[1];
                    // A DataTable can belong to only one DataSet, so both tables are detached from
                    // the reader's set before being added to DataSourceReport.
                    dataSet.Tables.Remove(dtbl);
                    dataSet.Tables.Remove(tbTotalBalance);
                    // Despite the variable name, the first result set becomes tbDetail and feeds
                    // the grid, while dtbl becomes tbTotalBalance.
                    tbTotalBalance.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(tbTotalBalance);
                    oBrowse = new FormBrowse(SysObj, tbTotalBalance.DefaultView, tableShow);
                    // These handlers are attached only here, so each grid instance gets them once.
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    dtbl.TableName = "tbTotalBalance";
                    DataSourceReport.Tables.Add(dtbl);
                }
                else
                {
                    cmd.Parameters["@tungay"].Value = string.IsNullOrEmpty(StartDate.ToString()) == true ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@denngay"].Value = string.IsNullOrEmpty(EndDate.ToString()) == true ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@condition"].Value = dieu_kien;
                    // The old tables must go first, since adding a second table with the same name
                    // to DataSourceReport throws.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    if (DataSourceReport.Tables.Contains("tbTotalBalance"))
                        DataSourceReport.Tables.Remove("tbTotalBalance");

                    DataSet dataSet = SysObj.ExcuteReader(cmd);
                    tbTotalBalance = dataSet.Tables[0];
                    dtbl = dataSet.Tables[1];
                    dataSet.Tables.Remove(dtbl);
                    dataSet.Tables.Remove(tbTotalBalance);
                    tbTotalBalance.TableName = "tbDetail";
                    dtbl.TableName = "tbTotalBalance";
                    // The layout is rebuilt because tableShow can change between reloads when the
                    // report kind changes.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid, tableShow, tbTotalBalance);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid, tableShow);
                    oBrowse.DataGrid.DataSource = tbTotalBalance.DefaultView;
                    DataSourceReport.Tables.Add(tbTotalBalance);
                    DataSourceReport.Tables.Add(dtbl);
                    // The balance rows added below are appended on every call, so the previous set
                    // is cleared first to keep them from piling up.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                #region số dư đầu
                // On a reload the definitions below are rebuilt from the new dtbl, so the balance
                // rows follow the new query.
                string thongbaosd = "";
                string thongbaosdno = "";
                string thongbaosdco = "";
                if (M_LAN.Equals("V"))
                {
                    thongbaosd = "Số dư đầu kỳ:";
                    thongbaosdno = "Số dư nợ đầu kỳ:";
                    thongbaosdco = "Số dư có đầu kỳ:";
                }
                else
                {
                    thongbaosd = "Opening balance:";
                    thongbaosdno = "Opening debit balance:";
                    thongbaosdco = "Opening credit balance:";
                }

                // Caption choice: a positive opening debit gives the debit caption; otherwise a
                // positive opening credit gives the credit caption; otherwise the neutral caption.
                // For example, debit 0 and credit 200 give the credit caption. Every dtbl.Rows[0]
                // read assumes the balance set has at least one row; if it is empty, the exception
                // goes to the catch below.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = Convert.ToDouble(dtbl.Rows[0]["Du_no_dau_ky"]) > 0 ? thongbaosdno : Convert.ToDouble(dtbl.Rows[0]["Du_co_dau_ky"]) > 0 ? thongbaosdco : thongbaosd,
                    Calculator = new ValueSummaryCalculator()
                });

                SummaryDefinition summaryDefinitionBDn = new SummaryDefinition();
                summaryDefinitionBDn.SourceFieldName = "ps_no";
                // The amount is formatted into StringFormat using the M_IP_TIEN option as a .NET
                // numeric format; a value of zero or less shows the literal "0".
                if (Convert.ToDouble(dtbl.Rows[0]["Du_no_dau_ky"]) > 0)
                    summaryDefinitionBDn.StringFormat = Convert.ToDouble(dtbl.Rows[0]["Du_no_dau_ky"]).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    summaryDefinitionBDn.StringFormat = "0" ;
                summaryDefinitionBDn.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(summaryDefinitionBDn);

                SummaryDefinition summaryDefinitionBDc = new SummaryDefinition();
                summaryDefinitionBDc.SourceFieldName = "ps_co";
                if (Convert.ToDouble(dtbl.Rows[0]["Du_co_dau_ky"]) > 0)
                    summaryDefinitionBDc.StringFormat = Convert.ToDouble(dtbl.Rows[0]["Du_co_dau_ky"]).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    summaryDefinitionBDc.StringFormat = "0";
                
                summaryDefinitionBDc.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(summaryDefinitionBDc);

                SummaryDefinition summaryDefinitionBDnnt = new SummaryDefinition();
                summaryDefinitionBDnnt.SourceFieldName = "ps_no_nt";
                // The foreign currency columns use M_IP_TIEN_NT and, unlike the base columns,
                // format the zero case with it too.
                if (Convert.ToDouble(dtbl.Rows[0]["Du_no_dau_ky_nt"]) > 0)
                    summaryDefinitionBDnnt.StringFormat = Convert.ToDouble(dtbl.Rows[0]["Du_no_dau_ky_nt"]).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    summaryDefinitionBDnnt.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                summaryDefinitionBDnnt.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(summaryDefinitionBDnnt);

                SummaryDefinition summaryDefinitionBDcnt = new SummaryDefinition();
                summaryDefinitionBDcnt.SourceFieldName = "ps_co_nt";
                if (Convert.ToDouble(dtbl.Rows[0]["Du_co_dau_ky_nt"]) > 0)
                    summaryDefinitionBDcnt.StringFormat = Convert.ToDouble(dtbl.Rows[0]["Du_co_dau_ky_nt"]).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    summaryDefinitionBDcnt.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                summaryDefinitionBDcnt.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(summaryDefinitionBDcnt);

                // This caption goes after the opening rows; the two AddTotalSummary calls below
                // then add sums over the period's debit and credit columns.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = "dien_giai",
                    StringFormat =
                        M_LAN.Equals("V")
                            ? "Tổng phát sinh trong kỳ:"
                            : "Total arising amount:",
                    Calculator = new ValueSummaryCalculator()
                });
                
                #endregion

                // The option is wrapped as a composite format; with M_IP_TIEN set to #,##0, for
                // example, the pattern is "{0:#,##0}".
                oBrowse.AddTotalSummary(new[] {"ps_no", "ps_co"}, "{0:"+SysObj.GetOption("M_IP_TIEN").ToString()+"}",
                                        SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new[] { "ps_no_nt", "ps_co_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                                        SummaryCalculator.Sum);
                #region số dư cuối
                string thongbaosddk = "";
                string thongbaosdnocuoiky = "";
                string thongbaosdcocuoiky = "";
                if (M_LAN.Equals("V"))
                {
                    thongbaosddk = "Số dư cuối kỳ:";
                    thongbaosdnocuoiky = "Số dư nợ cuối kỳ:";
                    thongbaosdcocuoiky = "Số dư có cuối kỳ:";
                }
                else
                {
                    thongbaosddk = "Closing balance:";
                    thongbaosdnocuoiky = "Closing debit balance:";
                    thongbaosdcocuoiky = "Closing credit balance:";
                }

                // Same rule as the opening caption, applied to the closing balance columns
                // Du_no_cuoi_ky and Du_co_cuoi_ky.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = Convert.ToDouble(dtbl.Rows[0]["Du_no_cuoi_ky"]) > 0 ? thongbaosdnocuoiky : Convert.ToDouble(dtbl.Rows[0]["Du_co_cuoi_ky"]) > 0 ? thongbaosdcocuoiky : thongbaosddk,
                    Calculator = new ValueSummaryCalculator()
                });

               // Closing rows mirror the opening ones: a positive balance is shown with the
               // matching money format, and otherwise zero is shown.
               SummaryDefinition summaryDefinitionKTn = new SummaryDefinition();
                summaryDefinitionKTn.SourceFieldName = "ps_no";
                if (Convert.ToDouble(dtbl.Rows[0]["Du_no_cuoi_ky"]) > 0)
                    summaryDefinitionKTn.StringFormat = Convert.ToDouble(dtbl.Rows[0]["Du_no_cuoi_ky"]).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    summaryDefinitionKTn.StringFormat = "0";
                summaryDefinitionKTn.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(summaryDefinitionKTn);

                SummaryDefinition summaryDefinitionKTc = new SummaryDefinition();
                summaryDefinitionKTc.SourceFieldName = "ps_co";
                if (Convert.ToDouble(dtbl.Rows[0]["Du_co_cuoi_ky"]) > 0)
                    summaryDefinitionKTc.StringFormat = Convert.ToDouble(dtbl.Rows[0]["Du_co_cuoi_ky"]).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                else
                    summaryDefinitionKTc.StringFormat = "0";
                summaryDefinitionKTc.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(summaryDefinitionKTc);

                SummaryDefinition summaryDefinitionKTnnt = new SummaryDefinition();
                summaryDefinitionKTnnt.SourceFieldName = "ps_no_nt";
                if (Convert.ToDouble(dtbl.Rows[0]["Du_no_cuoi_ky_nt"]) > 0)
                    summaryDefinitionKTnnt.StringFormat = Convert.ToDouble(dtbl.Rows[0]["Du_no_cuoi_ky_nt"]).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    summaryDefinitionKTnnt.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                summaryDefinitionKTnnt.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(summaryDefinitionKTnnt);

                SummaryDefinition summaryDefinitionKTcnt = new SummaryDefinition();
                summaryDefinitionKTcnt.SourceFieldName = "ps_co_nt";
                if (Convert.ToDouble(dtbl.Rows[0]["Du_co_cuoi_ky_nt"]) > 0)
                    summaryDefinitionKTcnt.StringFormat = Convert.ToDouble(dtbl.Rows[0]["Du_co_cuoi_ky_nt"]).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                else
                    summaryDefinitionKTcnt.StringFormat = (0).ToString(SysObj.GetOption("M_IP_TIEN_NT").ToString());
                summaryDefinitionKTcnt.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(summaryDefinitionKTcnt);
                #endregion

                // The title is set on every call, so a reload with another account or customer
                // updates it.
                if (M_LAN.Equals("V"))
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Sổ đối chiếu công nợ: Tk " + tk_cn + ", khách hàng " + ma_kh + " - " + ten_kh);
                else
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Customer receivables comparion book: Account " + tk_cn + ", Customer " + ma_kh + " - " + ten_kh);

                // Only the first load opens the browse window modally; the search form is closed
                // after that window returns. A reload only refreshes the grid that is already
                // open.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ARSO2M_1";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
                
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // From here on the search form is in reload mode, so its next search is not a first
            // load.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Queued at Background priority so the focus is set after the form has been shown and
            // laid out.
            _frmSearch.Dispatcher.BeginInvoke(
                new Action(() =>
                               {
                                   _frmSearch.txtAccount.IsFocus = true;
                               }), DispatcherPriority.Background, null);
            
            // Closing is cancelled and the form hidden, so the same instance and its entered
            // values stay alive for CTRL_R to read.
            _frmSearch.Closing += (ss, ee) =>
                                  {
                                      ee.Cancel = true;
                                      _frmSearch.Visibility = Visibility.Hidden;
                                  };
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Combo value "1" selects kind false, which CallGridVouchers turns into style 2; any
            // other value gives style 1.
            bool KindReport = true;
            if(_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
            {
                KindReport = false;
            }
            // Reloads through the shared command, using the values currently in the hidden or
            // visible search form.
            CallGridVouchers(false, _frmSearch.txtAccount.Text.Trim(), _frmSearch.txtCustomer.Text.Trim(), _frmSearch.txtCustomer.RowResult["ten_kh"].ToString().Trim(), _frmSearch.txtma_dvcs.Text.Trim(), _frmSearch.TxtStartDateTime.Value,
                                            _frmSearch.TxtEndDateTime.Value, KindReport);
        }

        /// <summary>
        /// Picks the column set from the command row by language and kind: "V" with 1 gives
        /// Vbrowse1, and any other language with 2 gives Ebrowse2. A kind other than 1 or 2 returns
        /// an empty string. This check upper-cases M_LAN before comparing, so "v" also selects the
        /// V columns here.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string tableShow = string.Empty;

            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            tableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            tableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            tableShow = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            tableShow = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            return tableShow;
        }

        private static void oBrowse_F7(object s, EventArgs e)
        {
            // The report file comes from the command row, and the style is the kind from the last
            // CallGridVouchers.
            ReportManager ofrm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(),KindStyleReport);

            // DataSourceReport is passed by ref with the grid and the table name tbDetail before
            // the preview, and ResetFilter is called on the same table after Preview returns, so
            // the report sees the data set as it stands between the two calls.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse,ref DataSourceReport,"tbDetail");
            
            ofrm.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
    }
}
