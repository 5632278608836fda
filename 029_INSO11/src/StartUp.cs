/*
 * Opens a filter dialog for one menu command, then shows a stock ledger grid whose rows come from
 * that command's stored procedure. Its second result table adds opening, receipt, issue and
 * closing summary rows. All state is static and shared: CommandInfo, _frmSearch, oBrowse,
 * DataSourceReport and KindStyleReport. Run must load CommandInfo and create _frmSearch before
 * CallGridVouchers is used. The first load builds the grid and shows it modally. Ctrl+R reloads
 * into the same grid, Ctrl+L brings the filter dialog back, and F7 previews a report from
 * DataSourceReport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using SmErrorLib;
using SmReport;
using LorlaNor;
using System.Windows.Controls;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;

namespace INSO11
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Filter dialog; kept static so the Ctrl+R handler can read its current values and Ctrl+L
        /// can show it again.
        /// </summary>
        static FrmLoc _frmSearch;
        /// <summary>
        /// Grid wrapper created only on the first load; later reloads rebind and rebuild summaries
        /// on this same instance.
        /// </summary>
        static FormBrowse oBrowse;
        /// <summary>
        /// Menu command row; supplies the stored procedure name, the titles bar/bar2, rep_file and
        /// the browse column lists.
        /// </summary>
        static DataRow CommandInfo;
        public static DateTime M_ngay_ct0; //Ngay khoa so
        public static string M_ma_nt0;
        static SqlCommand cmd;
        /// <summary>
        /// Ends the process with exit code 0 once the dialog closes or an error has been logged, so
        /// nothing after the Run call in App executes.
        /// </summary>
        public override void Run()
        {
            Namespace = "INSO11";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1"); //Ngay khoa so
                // With no command row no dialog is shown and the process exits straight away.
                if (CommandInfo != null)
                {
                    _frmSearch = new FrmLoc();
                    // Concatenating with "" turns a null or DBNull column into text before
                    // Cat_Dau; language "V" picks bar, any other picks bar2.
                    _frmSearch.Title = (M_LAN.Equals("V")) ? SysFunc.Cat_Dau("" + CommandInfo["bar"]) : SysFunc.Cat_Dau("" + CommandInfo["bar2"]);
                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Holds the detail rows as "Table" and the summary row as "Table1"; the report preview in
        /// the F7 handler reads these names.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// On first load, builds the grid and shows it modally. Otherwise it swaps fresh tables
        /// into the open grid. Both paths then rebuild the four summary blocks from row 0 of the
        /// summary table.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string ma_kho, string ten_kho, string ma_vt, string ten_vt, object StartDate, object EndDate, string filter, int KindReport)
        {
            try
            {
                DataTable tblDetail;
                DataTable tblSumary;
                DataSet ds;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition";
                    // A non-empty date value must be a DateTime and is sent as an eight-digit
                    // year-month-day string; an empty value sends an empty string.
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = filter;
                    ds = SysObj.ExcuteReader(cmd);
                    // The procedure must return at least two tables: detail rows first, then a
                    // summary table with at least one row.
                    tblDetail = ds.Tables[0];
                    tblSumary = ds.Tables[1];
                    // A DataTable can belong to only one DataSet, so both are detached from ds
                    // before being added to DataSourceReport; adding them first would throw.
                    ds.Tables.Remove(tblSumary);
                    ds.Tables.Remove(tblDetail);
                    tblDetail.TableName = "Table";
                    tblSumary.TableName = "Table1";
                    DataSourceReport.Tables.Add(tblDetail);
                    DataSourceReport.Tables.Add(tblSumary);
                    // Remembered so Ctrl+R reloads and F7 reports reuse the same layout kind.
                    KindStyleReport = KindReport;
                    oBrowse = new FormBrowse(SysObj, tblDetail.DefaultView, GetTableShow(KindStyleReport));
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    // For example, with language "V", site K1 and item VT01 the title becomes bar
                    // + ": Kho - K1, vat tu - VT01"; an empty site drops the site part.
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(((M_LAN.Equals("V")) ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()) + ((!string.IsNullOrEmpty(ma_kho)) ? ((M_LAN.Equals("V")) ? ": Kho - " : ": Site - ") + ma_kho : "") + ", " + ((M_LAN.Equals("V")) ? "vat tu" : "item") + " - " + ma_vt);
                }
                else
                {
                    // The old tables are removed by name first, because adding a second table
                    // named "Table" to the collection would throw.
                    if (DataSourceReport.Tables["Table"] != null) DataSourceReport.Tables.Remove("Table");
                    if (DataSourceReport.Tables["Table1"] != null) DataSourceReport.Tables.Remove("Table1");

                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition";
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = filter;
                    ds = SysObj.ExcuteReader(cmd);
                    tblDetail = ds.Tables[0];
                    tblSumary = ds.Tables[1];
                    ds.Tables.Remove(tblSumary);
                    ds.Tables.Remove(tblDetail);
                    tblDetail.TableName = "Table";
                    tblSumary.TableName = "Table1";

                    oBrowse.frmBrw.oBrowse.DataSource = tblDetail.DefaultView;
                    DataSourceReport.Tables.Add(tblDetail);
                    DataSourceReport.Tables.Add(tblSumary);

                    // Every summary definition is cleared so the blocks built below are not
                    // stacked on top of the previous load's.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(((M_LAN.Equals("V")) ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()) + ((!string.IsNullOrEmpty(ma_kho)) ? ((M_LAN.Equals("V")) ? ": Kho - " : ": Site - ") + ma_kho : "") + ", " + ((M_LAN.Equals("V")) ? "vat tu" : "item") + " - " + ma_vt);
                }
                // Each block starts with a label in the dien_giai column; the values for that
                // block are then placed in the quantity and amount columns.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = (M_LAN.Equals("V")) ? "Tồn đầu kỳ:" : "Opening stock:",
                    Calculator = new ValueSummaryCalculator()
                });
                // So tien dau ky
                if (ToDec(tblSumary.Rows[0]["tondk"]) >= 0)
                {
                    // A zero or positive opening quantity goes under the receipt column; a
                    // negative one is shown as a positive number under issue, so -5 gives sl_nhap
                    // blank and sl_xuat "5".
                    oBrowse.AddValueSummary(new string[] { "sl_nhap" }, new string[] { tblSumary.Rows[0]["tondk"].ToString() });
                    oBrowse.AddValueSummary(new string[] { "sl_xuat" }, new string[] { " " });
                }
                else
                {
                    oBrowse.AddValueSummary(new string[] { "sl_nhap" }, new string[] { " " });
                    oBrowse.AddValueSummary(new string[] { "sl_xuat" }, new string[] { (-ToDec(tblSumary.Rows[0]["tondk"])).ToString() });
                }


                // The opening amount uses the same sign split between tien_nhap and tien_xuat.
                if (ToDec(tblSumary.Rows[0]["dudk"]) >= 0)
                {
                    oBrowse.AddValueSummary(new string[] { "tien_nhap" }, new string[] { tblSumary.Rows[0]["dudk"].ToString() });
                    oBrowse.AddValueSummary(new string[] { "tien_xuat" }, new string[] { " " });
                }
                else
                {

                    oBrowse.AddValueSummary(new string[] { "tien_nhap" }, new string[] { " " });
                    oBrowse.AddValueSummary(new string[] { "tien_xuat" }, new string[] { (-ToDec(tblSumary.Rows[0]["dudk"])).ToString() });
                }
                // The opening foreign-currency amount uses the same sign split between tien_nt_n
                // and tien_nt_x.
                if (ToDec(tblSumary.Rows[0]["du_ntdk"]) >= 0)
                {
                    oBrowse.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { tblSumary.Rows[0]["du_ntdk"].ToString() });
                    oBrowse.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { " " });
                }
                else
                {
                    oBrowse.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { " " });
                    oBrowse.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { (-ToDec(tblSumary.Rows[0]["du_ntdk"])).ToString() });
                }

                // Nhap trong ky(PS)
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = (M_LAN.Equals("V")) ? "Nhập trong kỳ:" : "Receipt in period:",
                    Calculator = new ValueSummaryCalculator()
                });
                // The format string wraps the option value as "{0:option}"; the quantity,
                // foreign-currency and amount columns each read their own option.
                oBrowse.AddTotalSummary(new string[] { "sl_nhap" }, "{0:" + SysObj.GetOption("M_IP_SL").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_nt_n" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_nhap" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                // The issue columns are blanked so this row shows only receipt totals.
                oBrowse.AddValueSummary(new string[] { "sl_xuat" ,"tien_xuat","tien_nt_x"}, new string[] { " " });

                // Xuat trong ky (PS)
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = (M_LAN.Equals("V")) ? "Xuất trong kỳ:" : "Issue in period:",
                    Calculator = new ValueSummaryCalculator()
                });
                oBrowse.AddTotalSummary(new string[] { "sl_xuat" }, "{0:" + SysObj.GetOption("M_IP_SL").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_nt_x" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_xuat" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                // The receipt columns are blanked so this row shows only issue totals.
                oBrowse.AddValueSummary(new string[] { "sl_nhap", "tien_nhap", "tien_nt_n" }, new string[] { " " });

                // Ton cuoi ky
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = (M_LAN.Equals("V")) ? "Tồn cuối kỳ:" : "Closing stock:",
                    Calculator = new ValueSummaryCalculator()
                });
                // The closing quantity goes under sl_nhap whatever its sign. The closing amounts
                // below use the same split as the opening ones.
                oBrowse.AddValueSummary(new string[] { "sl_nhap" }, new string[] { tblSumary.Rows[0]["tonck"].ToString() });
                if (ToDec(tblSumary.Rows[0]["duck"]) >= 0)
                {
                    oBrowse.AddValueSummary(new string[] { "tien_nhap" }, new string[] { tblSumary.Rows[0]["duck"].ToString() });
                }

                if (ToDec(tblSumary.Rows[0]["du_ntck"]) >= 0)
                {
                    oBrowse.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { tblSumary.Rows[0]["du_ntck"].ToString() });
                }

                // A negative closing amount is shown as a positive number under tien_xuat.
                if (ToDec(tblSumary.Rows[0]["duck"]) < 0)
                {
                    oBrowse.AddValueSummary(new string[] { "tien_xuat" }, new string[] { (-ToDec(tblSumary.Rows[0]["duck"])).ToString() });
                }

                if (ToDec(tblSumary.Rows[0]["du_ntck"]) < 0)
                {
                    oBrowse.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { (-ToDec(tblSumary.Rows[0]["du_ntck"])).ToString() });
                }

                // Only the first load shows the grid modally, and the filter dialog is closed once
                // the grid is dismissed. A reload only refreshes the grid that is already open.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INSO1_1";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failure part-way can leave the grid
                // with only some of its summaries.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Null and DBNull count as 0. Any other value is unboxed, so it must be a boxed decimal
        /// exactly; a boxed int, for example, throws InvalidCastException.
        /// </summary>
        static decimal ToDec(object value)
        {
            if (value == null || value is DBNull) return 0;
            else return (decimal)value;
        }
        /// <summary>
        /// Ctrl+R reruns the query with the dialog's current site, item, dates and filter without
        /// showing the dialog again.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string para = _frmSearch.GetFilter();
            CallGridVouchers(false,
                    _frmSearch.txtKho.Text,
                    _frmSearch.lblTenKho.Text,
                    _frmSearch.txtVatTu.Text,
                    _frmSearch.lblTenVT.Text,
                    _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, para, KindStyleReport);
        }

        /// <summary>
        /// Ctrl+L marks the dialog as no longer on its first load and makes it visible again.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Background priority delays focusing the item box until pending layout and render
            // work has run.
            _frmSearch.Dispatcher.BeginInvoke(new Action(() => { _frmSearch.txtVatTu.IsFocus = true; }), 
                DispatcherPriority.Background, null);
        
            // Closing is cancelled and the window is hidden instead, so _frmSearch stays usable
            // for later Ctrl+R and Ctrl+L calls.
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler((object ss, System.ComponentModel.CancelEventArgs ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// F7 copies the grid's currently filtered rows into "Table", previews the report, and then
        /// restores the unfiltered table.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oReport = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "Table");
            oReport.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "Table");
        }

        /// <summary>
        /// Stays -1 until the first load stores the chosen kind.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// Reads the language option again and upper-cases it: "V" picks the V column lists, any
        /// other value the E lists. A kind other than 0 or 1 returns an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string strTemp = string.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0: strTemp = CommandInfo["Vbrowse1"].ToString(); break;
                        case 1: strTemp = CommandInfo["Vbrowse2"].ToString(); break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0: strTemp = CommandInfo["Ebrowse1"].ToString(); break;
                        case 1: strTemp = CommandInfo["Ebrowse2"].ToString(); break;
                    }
                    break;
            }
            return strTemp;
        }
    }
}
