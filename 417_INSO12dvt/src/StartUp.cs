/*
 * Shows a stock movement screen for one warehouse and material. A search form collects the filter,
 * and a stored procedure named in the menu's command record returns movement rows plus a balance
 * row. A grid browse shows those rows with opening, in-period and closing summary lines. Run loads
 * the command record and options, then shows the search form modally. CallGridVouchers, on its
 * first call (isFirstLoad true), creates and shows the browse, and CTRL_R calls it again with
 * false to reload in place. Static fields carry the form, browse, command record and report data
 * between these calls and the browse key handlers (F7 preview, CTRL_R reload, CTRL_L reopen
 * search).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;

using SmErrorLib;
using System.Windows.Threading;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
namespace INSO1_2dvt
{
    /// <summary>
    /// All state lives in static fields, so one search form and one browse exist per process, and
    /// Run ends the process when its dialog returns.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// CTRL_R reads the warehouse, material and date fields of this form, so it must stay alive
        /// while the browse is open.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Set true only after the browse's modal dialog returns; until then the Closing handler
        /// added in CTRL_L hides the search form instead of letting it close.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Supplies the stored procedure name, titles, browse layouts and report file; when it is
        /// null, Run shows nothing and exits.
        /// </summary>
        private static DataRow CommandInfo;
        private static SqlCommand cmd;
        /// <summary>
        /// Report data for F7; after a successful load it holds the latest result sets under the
        /// names Table and Table1.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Set on first load and passed back on every reload; 0 and 1 pick a layout in
        /// GetTableShow, while -1 or any other value gives an empty string.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string Ma_ct = "";
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string M_2DVT_CK = "0";
        public static string Dvt_loc = "";
        public override void Run()
        {
            Namespace = "INSO1_2dvt";  
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // These options are read before the CommandInfo check, so a failing read is logged
                // and the process exits without showing a form.
                M_2DVT_CK = SysObj.GetOption("M_2DVT_CK").ToString().Trim();
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                if (CommandInfo != null)
                {
                    _frmSearch = new FrmLoc();
                    browseClosed = false;
                    _frmSearch.Title = (M_LAN.Equals("V")) ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    // Blocks until the search form really closes, which CallGridVouchers does
                    // after the browse dialog returns.
                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Reached after the dialog returns, when CommandInfo is null, or after a logged
            // exception, with exit code 0 in each case.
            Environment.Exit(0);
        }
        /// <summary>
        /// Runs the stored procedure and shows or refreshes the browse. True builds the browse,
        /// wires its keys and blocks in ShowDialog; false replaces the data of the existing browse,
        /// so a first load must come before it. Any exception, including a second result set with
        /// no rows, is logged and swallowed.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad,string ma_kho, string ten_kho,string ma_vt, string ten_vt,object StartDate, object EndDate, string filter, int KindReport)
        {
            try
            {
                DataSet tmpds;
                DataTable tmpTable, tmpTable1;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // Only the procedure name is concatenated from CommandInfo; the filter and the
                    // other values go as parameters in this fixed order.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition, @Ma_ct, @Dvt";
                    // An empty StartDate or EndDate is sent as an empty string; otherwise the
                    // value must unbox to DateTime and is formatted yyyyMMdd, eight digits: four
                    // for the year and two each for month and day.
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char, 16).Value = (string.IsNullOrEmpty(StartDate.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = (string.IsNullOrEmpty(EndDate.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = filter;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
                    cmd.Parameters.Add("@Dvt", SqlDbType.NVarChar).Value = Dvt_loc;

                   tmpds = SysObj.ExcuteReader(cmd);
                   // Copies are needed because a DataTable can belong to only one DataSet; the
                   // names Table and Table1 are the ones the reload and F7 rely on.
                   tmpTable = tmpds.Tables[0].Copy(); tmpTable.TableName = "Table";
                           tmpTable1 = tmpds.Tables[1].Copy(); tmpTable1.TableName = "Table1";
                    DataSourceReport.Tables.Add(tmpTable);
                    DataSourceReport.Tables.Add(tmpTable1);
                    KindStyleReport = KindReport;                    
                    // The grid shows the DefaultView of the first result set, using the layout
                    // string from GetTableShow.
                    oBrowse = new FormBrowse(SysObj, tmpTable.DefaultView, GetTableShow(KindStyleReport));
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    // Example: in English with ma_kho K1 and ma_vt VT01, title2 is followed by ":
                    // Stock - K1, Material - VT01" before Cat_Dau; an empty ma_kho drops the stock
                    // part.
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(((M_LAN.Equals("V")) ? CommandInfo["title"] : CommandInfo["title2"])
                                                         +((!string.IsNullOrEmpty(ma_kho)) ? ((M_LAN.Equals("V")) ? ": Kho - " : ": Stock - ") + ma_kho : "")
                                                            +", " + ((M_LAN.Equals("V")) ? "Vat tu" : "Material")+" - "+ma_vt);
                }
                else
                {
                                    // The old tables are removed first because adding a second
                                    // table with the same name to a DataSet throws.
                                    if (DataSourceReport.Tables.Contains("Table")&& DataSourceReport.Tables.Contains("Table1"))
                                    {
                                        DataSourceReport.Tables.Remove("Table");
                                        DataSourceReport.Tables.Remove("Table1");
                                    }
                                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition,@Ma_ct, @Dvt";
                    cmd.Parameters.Add("@StartDate", SqlDbType.Char, 16).Value = (string.IsNullOrEmpty(StartDate.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = (string.IsNullOrEmpty(EndDate.ToString())) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = filter;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
                    cmd.Parameters.Add("@Dvt", SqlDbType.NVarChar).Value = Dvt_loc;

                    tmpds = SysObj.ExcuteReader(cmd);
                    tmpTable = tmpds.Tables[0].Copy(); tmpTable.TableName = "Table";
                    tmpTable1 = tmpds.Tables[1].Copy(); tmpTable1.TableName = "Table1";
                    // Rebinds the existing grid to the new rows instead of creating a new browse.
                    oBrowse.frmBrw.oBrowse.DataSource = tmpTable.DefaultView;
                    
                    DataSourceReport.Tables.Add(tmpTable);
                    DataSourceReport.Tables.Add(tmpTable1);

                    // Clears the previous summary lines so the blocks added below are not stacked
                    // on the old ones.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();                   
                    oBrowse.UpdateSumaryFields();                    
                    oBrowse.SetActiveRecord();
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(((M_LAN.Equals("V")) ? CommandInfo["title"] : CommandInfo["title2"])
                                                        + ((!string.IsNullOrEmpty(ma_kho)) ? ((M_LAN.Equals("V")) ? ": Kho - " : ": Stock - ") + ma_kho : "")
                                                           +", "+ ((M_LAN.Equals("V")) ? "Vat tu" : "Material") + " - " + ma_vt);
                }
                // Four labelled summary blocks are added in order: opening balance, receipts,
                // issues and closing balance. Each block's label goes in the ten_kh or ten_kh2
                // column, depending on the language.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition() { SourceFieldName = ((M_LAN.Equals("V")) ? "ten_kh" : "ten_kh2"), StringFormat = ((M_LAN.Equals("V")) ? "Tồn đầu kỳ:" : "Opening stock:"), Calculator = new ValueSummaryCalculator() });
                // Opening and closing figures come from the first row of the second result set
                // (tondk, dudk and du_ntdk here; tonck, duck and du_ntck below), so that row must
                // exist.
                oBrowse.AddValueSummary(new string[] { "sl_nhap" }, new string[] { tmpTable1.Rows[0]["tondk"].ToString() });
                oBrowse.AddValueSummary(new string[] { "sl_xuat" }, new string[] { " " });
                oBrowse.AddValueSummary(new string[] { "tien_nhap" }, new string[] { tmpTable1.Rows[0]["dudk"].ToString() });
                oBrowse.AddValueSummary(new string[] { "tien_xuat" }, new string[] { " " });
                oBrowse.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { tmpTable1.Rows[0]["du_ntdk"].ToString() });
                oBrowse.AddValueSummary(new string[] { "tien_nt_x" }, new string[] { " " });

                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition() { SourceFieldName = ((M_LAN.Equals("V")) ? "ten_kh" : "ten_kh2"), StringFormat = ((M_LAN.Equals("V")) ? "Nhập trong kỳ:" : "Receipt in period:"), Calculator = new ValueSummaryCalculator() });
                // Totals sum the grid column using the format from the M_IP_SL, M_IP_TIEN_NT or
                // M_IP_TIEN option; if the option holds N2, the format becomes {0:N2}.
                oBrowse.AddTotalSummary(new string[] { "sl_nhap" }, "{0:" + SysObj.GetOption("M_IP_SL").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_nt_n" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_nhap" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                // In this block, the columns of the opposite movement get a single space as their
                // value.
                oBrowse.AddValueSummary(new string[] { "sl_xuat", "tien_xuat", "tien_nt_x" }, new string[] { " " });

                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition() { SourceFieldName = ((M_LAN.Equals("V")) ? "ten_kh" : "ten_kh2"), StringFormat = ((M_LAN.Equals("V")) ? "Xuất trong kỳ:" : "Issue in period:"), Calculator = new ValueSummaryCalculator() });
                oBrowse.AddTotalSummary(new string[] { "sl_xuat" }, "{0:" + SysObj.GetOption("M_IP_SL").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_nt_x" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "tien_xuat" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                oBrowse.AddValueSummary(new string[] { "sl_nhap", "tien_nhap", "tien_nt_n" }, new string[] { " " });

                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition() { SourceFieldName = ((M_LAN.Equals("V")) ? "ten_kh" : "ten_kh2"), StringFormat = ((M_LAN.Equals("V")) ? "Tồn cuối kỳ:" : "Closing stock:"), Calculator = new ValueSummaryCalculator() });
                oBrowse.AddValueSummary(new string[] { "sl_nhap" }, new string[] { tmpTable1.Rows[0]["tonck"].ToString() });
                oBrowse.AddValueSummary(new string[] { "tien_nhap" }, new string[] { tmpTable1.Rows[0]["duck"].ToString() });
                oBrowse.AddValueSummary(new string[] { "tien_nt_n" }, new string[] { tmpTable1.Rows[0]["du_ntck"].ToString() });
                // Only the first call shows the browse; a reload returns here because the browse
                // is already open.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INSO1_2dvt_1";
                    oBrowse.ShowDialog();
                    // Set before closing the search form so that its Closing handler lets it close
                    // and the ShowDialog in Run can return.
                    browseClosed = true;
                    _frmSearch.Close();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Returns 0 for null or DBNull; any other value must be a boxed decimal, or the cast
        /// throws.
        /// </summary>
        static decimal ToDec(object value)
        {
            if (value == null || value is DBNull) return 0;
            return (decimal)value;
        }

        /// <summary>
        /// Reloads with the search form's current fields and the stored layout, keeping the same
        /// browse open.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {

            string filter = _frmSearch.GetFilter();

            CallGridVouchers(false, _frmSearch.txtKho.Text, _frmSearch.lblTenKho.Text, _frmSearch.txtVatTu.Text, _frmSearch.lblTenVT.Text, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, filter, KindStyleReport);

        }
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks the search form as not the first load and shows it again; focus is queued at
            // background priority so it runs after the form becomes visible.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmSearch.TxtStartDateTime.Focus();
            }), DispatcherPriority.Background);
            // While the browse is open, cancelling the close and hiding the form keeps it alive, so
            // CTRL_R can still read its fields. This handler is attached again on every CTRL_L.
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Builds a report from rep_file and the stored layout. The grid's state is copied into the
        /// Table of DataSourceReport before preview, and ResetFilter runs on Table afterwards, so
        /// the data set is reset before the next preview or reload.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {


            SmReport.ReportManager repMngr = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "Table");
            repMngr.Preview(DataSourceReport);
            LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "Table");

        }

        /// <summary>
        /// Picks the browse layout string from CommandInfo. It uses the V columns when the
        /// upper-cased M_LAN option is V and the E columns otherwise. KindReport 0 maps to browse1
        /// and 1 to browse2; any other value returns an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string tmpShowTable = string.Empty;
            string L_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (L_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            tmpShowTable = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            tmpShowTable = CommandInfo["Vbrowse2"].ToString();
                            break;

                        default:
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            tmpShowTable = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            tmpShowTable = CommandInfo["Ebrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
            }
            return tmpShowTable;
        }
    }
}
