/*
 * Runs a stock movement report for one warehouse and material. Run loads the menu's command row
 * into CommandInfo and opens the FrmLoc search dialog modally, and CallGridVouchers runs the
 * stored procedure named in that row and shows the results. On the first load CallGridVouchers
 * builds a FormBrowse grid and shows it modally; later calls, such as the CTRL_R handler's, rebind
 * the same grid. Every load rebuilds four summary rows: opening stock, receipts, issues and
 * closing stock. CommandInfo, oBrowse, _frmSearch, KindStyleReport and DataSourceReport are static
 * state shared by these steps, so Run must set CommandInfo before any load, and a first load must
 * create oBrowse before any reload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.SMFormBrowse;
using SmReport;
using SysLib;
using JalroTra;


namespace INSO1
{
    /// <summary>
    /// SysObj, Menu_Id, M_LAN and Namespace are used here without being declared in this class, so
    /// they come from StartupBase.
    /// </summary>
    class StartUp:StartupBase
    {
        #region Variable
        /// <summary>
        /// Holds the report tables. "tbInfo" must already be in this set before a reload. "Table"
        /// holds the detail rows and "Table1" the balance row.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Stays -1 until the first load stores the report kind, which the CTRL_R reload and the F7
        /// preview then reuse.
        /// </summary>
        static int KindStyleReport = -1;
        static FrmLoc _frmSearch;
        /// <summary>
        /// Becomes true once the browse dialog returns, so the search form's Closing handler lets
        /// the form really close instead of hiding it.
        /// </summary>
        private static bool browseClosed;
        static FormBrowse oBrowse;
        /// <summary>
        /// Command row whose columns are read here: parameter, bar/bar2, title/title2, store_proc,
        /// rep_file, Vbrowse1/2 and Ebrowse1/2.
        /// </summary>
        static DataRow CommandInfo;
        public static string Ma_ct = "";
        public static string M_ma_nt0;
        static SqlCommand cmd;
        #endregion

        /// <summary>
        /// When no command row is found, no form is shown. The process exits with code 0 in every
        /// case, including after an exception has been logged.
        /// </summary>
        public override void Run()
        {
            Namespace = "INSO1";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();


                if (CommandInfo != null)
                {
                    Ma_ct = CommandInfo["parameter"].ToString();
                    _frmSearch = new FrmLoc();
                    browseClosed = false;
                    // Uses the bar column when M_LAN is "V" and bar2 otherwise, passing either one
                    // through Cat_Dau.
                    _frmSearch.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    // This call blocks; a first-load CallGridVouchers closes this form after its
                    // own browse dialog returns.
                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception e)
            {
                SmErrorLib.ErrorLog.CatchMessage(e);
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// isFirstLoad true creates and shows the browse window; false needs an oBrowse from an
        /// earlier first load and rebinds it. Both paths then rebuild the summary rows from the
        /// first two result tables.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string ma_kho, string ten_kho, string ma_vt, string ten_vt, object StartDate, object EndDate, string filter, int KindReport)
        {
            try
            {
                DataTable ssms;
                DataTable tsgt;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // The procedure name is joined from the command row, and the three named
                    // placeholders bind to the parameters added below.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition";
                    // An empty value is sent as ""; any other value is cast to DateTime, so a
                    // non-date object throws and is logged by the catch. The yyyyMMdd format gives
                    // eight digits.
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char, 16).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = filter;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;

                    DataSet dtSource;
                    // The result must hold at least two tables. Index 0 holds the detail rows, and
                    // index 1 holds a balance row with tondk, dudk, du_ntdk, tonck, duck and
                    // du_ntck.
                    dtSource = SysObj.ExcuteReader(cmd);
                    ssms = dtSource.Tables[0];
                    tsgt = dtSource.Tables[1];

                    // A DataTable can belong to only one DataSet, so the tables must leave
                    // dtSource before being added to DataSourceReport, which would otherwise throw
                    // ArgumentException.
                    dtSource.Tables.Remove(ssms);
                    dtSource.Tables.Remove(tsgt);

                    // The F7 preview copies its filter into the table named "Table".
                    ssms.TableName = "Table";
                    tsgt.TableName = "Table1";
                    DataSourceReport.Tables.Add(ssms);
                    DataSourceReport.Tables.Add(tsgt);

                    KindStyleReport = KindReport;
                    oBrowse = new FormBrowse(SysObj, ssms.DefaultView, GetTableShow(KindStyleReport));
                    
                    

                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    // Builds title (or title2), then ": Kho - code" or ": Stock - code" only when
                    // ma_kho is non-empty, then the material code. For example, English with
                    // ma_kho "K1" and ma_vt "VT01" gives title2 + ": Stock - K1, Material - VT01".
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["title"] : CommandInfo["title2"]) + (!string.IsNullOrEmpty(ma_kho) ? (M_LAN.Equals("V") ? ": Kho - " : ": Stock - ") + ma_kho : "") + ", " + (M_LAN.Equals("V") ? "Vat tu" : "Material") + " - " + ma_vt);
                }
                else
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition";
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char, 16).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = filter;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;

                    DataSet dtSource;
                    dtSource = SysObj.ExcuteReader(cmd);
                    // tbInfo is read before DataSourceReport is replaced. Copy is needed because
                    // the original table still belongs to the old DataSet.
                    var dtinfo = DataSourceReport.Tables["tbInfo"];
                    // A fresh set drops the old "Table" and "Table1", so adding the new tables
                    // with the same names does not collide.
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dtinfo.Copy());

                    ssms = dtSource.Tables[0];
                    tsgt = dtSource.Tables[1];

                    dtSource.Tables.Remove(ssms);
                    dtSource.Tables.Remove(tsgt);
                    ssms.TableName = "Table";
                    tsgt.TableName = "Table1";

                    oBrowse.frmBrw.oBrowse.DataSource = ssms.DefaultView;
                    
                    DataSourceReport.Tables.Add(ssms);
                    DataSourceReport.Tables.Add(tsgt);
                    // Clearing the summaries first keeps the rebuild below from adding a second
                    // copy of each summary row; a first load starts from a newly built FormBrowse
                    // instead.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    oBrowse.SetActiveRecord();
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["title"] : CommandInfo["title2"]) + (!string.IsNullOrEmpty(ma_kho) ? (M_LAN.Equals("V") ? ": Kho - " : ": Stock - ") + ma_kho : "") + ", " + (M_LAN.Equals("V") ? "Vat tu" : "Material") + " - " + ma_vt);
                }


                // The opening stock label is put on the name column, ten_kh or ten_kh2 depending
                // on the language, and the value summaries below fill the numeric columns.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                    {
                        SourceFieldName = M_LAN.Equals("V")?"ten_kh":"ten_kh2",
                        StringFormat = M_LAN.Equals("V") ? "Tồn đầu kỳ:" : "Opening stock:",
                        Calculator = new ValueSummaryCalculator()
                    });

                //Values
                decimal tondk = 0;
                decimal dudk = 0;
                decimal du_ntdk = 0;
                // Rows[0] needs at least one balance row. TryParse leaves 0 when the text is not a
                // number, so an empty or DBNull value shows as zero.
                decimal.TryParse(tsgt.Rows[0]["tondk"].ToString(), out tondk);
                decimal.TryParse(tsgt.Rows[0]["dudk"].ToString(), out dudk);
                decimal.TryParse(tsgt.Rows[0]["du_ntdk"].ToString(), out du_ntdk);

               
                // The format comes from an option. For example, with M_IP_SL "N2", a tondk of
                // 1234.5 shows as "1,234.50" in a culture that uses comma grouping.
                oBrowse.AddValueSummary(new[] { "sl_nhap" },
                                                    new[] { string.Format("{0:" + SysObj.GetOption("M_IP_SL").ToString() + "}", tondk) });
                
                // A single space leaves the issue columns blank on the opening row.
                oBrowse.AddValueSummary(new[] { "sl_xuat" },
                                                    new[] {  " " });

                oBrowse.AddValueSummary(new[] { "tien_nhap" },
                                                    new[] {  string.Format("{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", dudk) });

                oBrowse.AddValueSummary(new[] { "tien_xuat" },
                                                    new[] { " " });

                oBrowse.AddValueSummary(new[] { "tien_nt_n" },
                                                    new[] {  string.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", du_ntdk) });

                oBrowse.AddValueSummary(new[] { "tien_nt_x" },
                                                    new[] { " "});

                #region TỔng thu
                

                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = M_LAN.Equals("V")?"ten_kh":"ten_kh2",
                    StringFormat = M_LAN.Equals("V") ? "Nhập trong kỳ:" : "Receipt in period:",
                    Calculator = new ValueSummaryCalculator()
                });

                //Values
                oBrowse.AddTotalSummary(new[] { "sl_nhap" },
                                                    "{0:" + SysObj.GetOption("M_IP_SL").ToString() + "}",
                                                    SummaryCalculator.Sum);

                // In the receipts row, each receipt column shows the Sum of that column over the
                // grid rows, formatted with its matching option.
                oBrowse.AddTotalSummary(new[] { "tien_nt_n" },
                                                    "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                                                    SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new[] { "tien_nhap" },
                                                    "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}",
                                                    SummaryCalculator.Sum);

                // The issue columns stay blank on the receipts row.
                oBrowse.AddValueSummary(new[] { "sl_xuat", "tien_xuat", "tien_nt_x" },
                                                    new[] { " "});
                if (ssms.Rows.Count > 0)
                {
                    decimal sl_nhap = ssms.Select("1=1").Sum(p => p.Field<decimal>("sl_nhap"));
                    decimal tien_nhap = ssms.Select("1=1").Sum(p => p.Field<decimal>("tien_nhap"));
                    decimal tien_nt_n = ssms.Select("1=1").Sum(p => p.Field<decimal>("tien_nt_n"));
                }
                #endregion

                #region TỔng chi
                // The issues row mirrors the receipts row: sums go in the issue columns and the
                // receipt columns are blanked.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = M_LAN.Equals("V")?"ten_kh":"ten_kh2",
                    StringFormat = M_LAN.Equals("V") ? "Xuất trong kỳ:" : "Issue in period:",
                    Calculator = new ValueSummaryCalculator()
                });

                //Values
                oBrowse.AddTotalSummary(new[]{ "sl_xuat"},
                                                    "{0:" + SysObj.GetOption("M_IP_SL").ToString() + "}",
                                                    SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new[] { "tien_nt_x" },
                                                    "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                                                    SummaryCalculator.Sum);

                oBrowse.AddTotalSummary(new[] { "tien_xuat" },
                                                    "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}",
                                                    SummaryCalculator.Sum);
                oBrowse.AddValueSummary(new[] {  "sl_nhap", "tien_nhap", "tien_nt_n" },
                                                    new[] { " " });

                if (ssms.Rows.Count > 0)
                {
                    decimal sl_xuat = ssms.Select("1=1").Sum(p => p.Field<decimal>("sl_xuat"));
                    decimal tien_xuat = ssms.Select("1=1").Sum(p => p.Field<decimal>("tien_xuat"));
                    decimal tien_nt_x = ssms.Select("1=1").Sum(p => p.Field<decimal>("tien_nt_x"));
                }
                #endregion

                //Ton cuoi
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = M_LAN.Equals("V")?"ten_kh":"ten_kh2",
                    StringFormat = M_LAN.Equals("V") ? "Tồn cuối kỳ:" : "Closing stock:",
                    Calculator = new ValueSummaryCalculator()
                });

                //Values
                decimal tonck = 0;
                decimal duck = 0;
                decimal du_ntck = 0;
                // Closing balances come from the same first balance row, again defaulting to 0
                // when a value does not parse.
                decimal.TryParse(tsgt.Rows[0]["tonck"].ToString(), out tonck);
                decimal.TryParse(tsgt.Rows[0]["duck"].ToString(), out duck);
                decimal.TryParse(tsgt.Rows[0]["du_ntck"].ToString(), out du_ntck);

                // Like the opening balances, the closing values are placed in the receipt columns.
                oBrowse.AddValueSummary(new[] { "sl_nhap" },
                                                    new[] { string.Format("{0:" + SysObj.GetOption("M_IP_SL").ToString() + "}", tonck) });

                oBrowse.AddValueSummary(new[] { "tien_nhap" },
                                                    new[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", duck) });

                oBrowse.AddValueSummary(new[] { "tien_nt_n" },
                                                    new[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", du_ntck) });
                // Only a first load shows the window. ShowDialog blocks until the browse closes;
                // then browseClosed is set so that Close on the search form is not cancelled by
                // its Closing handler.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INSO1_1";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// Reads the current search form fields and reloads with isFirstLoad false, reusing the
        /// existing window and the stored report kind.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmSearch.GetFilter();
            CallGridVouchers(false, _frmSearch.txtKho.Text, _frmSearch.lblTenKho.Text, _frmSearch.txtVatTu.Text, _frmSearch.lblTenVT.Text, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, filter, KindStyleReport);
        }

        /// <summary>
        /// Shows the search form again over the browse window so the filter can be changed.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            //Cap nhat DieuKien loc cuoi cung
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Background priority lets the start date focus run after pending layout and rendering
            // work.
            _frmSearch.Dispatcher.BeginInvoke((Action)(() => { _frmSearch.TxtStartDateTime.Focus(); }), DispatcherPriority.Background);
            // While the browse is still open, closing the search form is cancelled and the form is
            // only hidden. After browseClosed is set, the close goes ahead.
            _frmSearch.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _frmSearch.Visibility = Visibility.Hidden; };
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from rep_file, and the layout kind is the one stored on the
            // first load.
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // Copies the grid's current filter into "Table" before the preview, then ResetFilter
            // is called on the same table after the preview returns.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "Table");
            rpt.Preview(DataSourceReport);
            LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "Table");
        }

        /// <summary>
        /// Upper-cases the M_LAN option, so "v" and "V" both read the Vbrowse columns and any other
        /// value reads Ebrowse. A KindReport other than 0 or 1 returns an empty string. For
        /// example, "v" with 1 gives Vbrowse2.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string TableShow = string.Empty;
            //* "V": Viet, "E": English
            switch ((SysObj.GetOption("M_LAN")).ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            TableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            TableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            TableShow = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            TableShow = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return TableShow;
        }


    }
}
