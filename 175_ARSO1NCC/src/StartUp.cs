/*
 * Builds a customer ledger screen. Run loads the menu's command row and system options, then shows
 * the FrmLoc search dialog. CallGridVouchers runs two stored procedures into the shared
 * DataSourceReport set: one returns the ledger rows and the other the opening and closing
 * balances. On a first load it creates the FormBrowse grid, wires the F7 event to a report preview
 * and the CTRL_R event to a reload, adds summary rows and shows the grid modally; a reload reruns
 * the saved commands into that same grid. All state sits in static fields, so Run must set
 * _frmSearch and CommandInfo, and a first load must come before any reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Windows.Documents;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SysLib;
using SmReport;


namespace ARSO1NCC
{
    class StartUp : StartupBase
    {
        #region Khai báo biến ---------------------------
        /// <summary>
        /// Search dialog created by Run; its controls are read again by the reload handler and by
        /// the English title branch.
        /// </summary>
        private static FrmLoc _frmSearch = null;
        /// <summary>
        /// Grid window created on a first load and reused by every reload.
        /// </summary>
        private static FormBrowse oBrowse = null;
        /// <summary>
        /// Command row for the current menu id; supplies the titles, the report file name and the
        /// column layouts read by GetTableShow.
        /// </summary>
        private static DataRow CommandInfo=null;
        /// <summary>
        /// Holds tbDetail and tbTotalBalance; this set is what the F7 preview prints.
        /// </summary>
        public static System.Data.DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Stays -1 until a first load sets it to 1 or 2; the F7 preview reads it when it fires.
        /// </summary>
        private static int KindStyleReport = -1;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        /// <summary>
        /// Both commands are built once on a first load and kept, so a reload can run them again.
        /// </summary>
        private static SqlCommand cmd = null;
        private static SqlCommand cmdDuDC = null;
        #endregion
        public override void Run()
        {
            // Loads the command row and system values, then opens the search dialog modally; if no
            // command row exists for the menu id, nothing is shown. A missing option or a
            // non-DateTime M_NGAY_KY1 throws here, and the catch logs it.
            StartupBase.Namespace = "ARSO1NCC";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                StartupBase.M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
               
                if (CommandInfo != null)
                {
                    
                     _frmSearch = new FrmLoc();
                    // Uses the Vietnamese caption column bar when M_LAN is "V", and bar2
                    // otherwise.
                    _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                     _frmSearch.ShowDialog();
                    
                       
                }
                
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Loads the ledger grid and its summary rows. With isFirstLoad true it builds and runs
        /// both commands from the arguments, then shows the grid and, once that modal grid closes,
        /// closes the search form. With false it reruns the saved commands, using the parameter
        /// values set at the first load, and rebuilds the summaries on the open grid. Any
        /// exception, including a balance result with no rows, is logged by the catch.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string tk_cn, string ma_kh, string ten_kh, object StartDate, object EndDate, int detail, bool KindReport,string ma_dvcs,string condition)
        {
            try
            {
                DataTable dtDetail;
                DataTable dtDuDC;
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = @"Exec [dbo].[Proc_ARSO1NCC] @Tk_cn, @Ma_kh, @StartDate, @EndDate, @Detail, @Ma_dvcs, @Condition";
                    cmd.Parameters.Add("@Tk_cn", SqlDbType.Char, 16).Value = tk_cn;
                    // Each underscore becomes [_], which SQL Server LIKE patterns read as a
                    // literal underscore; KH_01 is sent as KH[_]01.
                    cmd.Parameters.Add("@Ma_kh", SqlDbType.Char, 16).Value = ma_kh.Replace("_", "[_]");
                    // A non-empty date is cast to DateTime and sent as yyyyMMdd digits with no
                    // separators; an empty value is sent as an empty string.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Detail", SqlDbType.Int).Value = detail;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.Char, 16).Value = ma_dvcs.Replace("_", "[_]");
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = condition;

                    // Copy gives a table that belongs to no DataSet, because a DataTable already
                    // owned by the result set cannot be added to DataSourceReport.
                    dtDetail = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    dtDetail.TableName = "tbDetail";

                    // Old tables are removed first, since adding a second table with the same name
                    // to a DataSet throws.
                    if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");
                    if (DataSourceReport.Tables.Contains("tbTotalBalance")) DataSourceReport.Tables.Remove("tbTotalBalance");
                    DataSourceReport.Tables.Add(dtDetail);
                    // A true KindReport maps to layout 1 and false maps to 2; GetTableShow and the
                    // report both read this number.
                    KindStyleReport = KindReport ? 1 : 2;
                    oBrowse = new FormBrowse(StartupBase.SysObj, dtDetail.DefaultView, GetTableShow(KindStyleReport, detail));
                    // The handler captures detail from this first load. A reload changes neither
                    // detail nor KindStyleReport, so the preview keeps the first load's report
                    // kind.
                    oBrowse.F7 += delegate(object sender, EventArgs e)
                    {
                        ReportManager reportManger = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, detail.ToString());
                        // The grid and DataSourceReport are passed in before Preview, and
                        // ResetFilter runs on the same table afterwards, so tbDetail is prepared
                        // and then restored around each preview.
                        LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
                        reportManger.Preview(DataSourceReport);
                        LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
                    };
                    oBrowse.CTRL_R += (oBrowse_CTRL_R);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    // The Vietnamese title uses the name passed in; the English title re-reads the
                    // customer lookup so it can take the ten_kh2 name from the search form.
                    if (StartupBase.M_LAN.Equals("V"))
                        oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Sổ chi tiết công nợ: Tk " + tk_cn + ", Khách hàng " + ma_kh + " - " + ten_kh);
                    else
                    {
                        _frmSearch.txtCustomer.SearchInit();
                        oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Customer statement: Account " + tk_cn + ", Customer " + ma_kh + " - " + _frmSearch.txtCustomer.RowResult["ten_kh2"].ToString().Trim());
                    }
                    oBrowse.SetRowColorByTag("fsort", "0");

                    //Dữ liệu số dư đầu kỳ, và đầu cuối kỳ
                    cmdDuDC = new SqlCommand();
                    cmdDuDC.CommandText = "Exec [dbo].[Du_dauky_cuoiky_KH] @StartDate , @EndDate , @Condition ";
                    cmdDuDC.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmdDuDC.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    // Embeds the values as SQL text with each single quote doubled, so O'B becomes
                    // O''B. The customer must match exactly, while the account and unit are prefix
                    // matches; a null account becomes an empty prefix, so every account matches.
                    cmdDuDC.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = "  ma_kh = '" + ma_kh.Replace("'", "''") + "' and tk like '" + (tk_cn ?? string.Empty).Replace("'", "''") + "%' and ma_dvcs like '" + ma_dvcs.Replace("'", "''") + "%'" ;

                    dtDuDC = StartupBase.SysObj.ExcuteReader(cmdDuDC).Tables[0].Copy();
                    dtDuDC.TableName = "tbTotalBalance";
                    DataSourceReport.Tables.Add(dtDuDC);
                   
                }
                else
                {
                    // The reload branch runs cmd and cmdDuDC exactly as the first load built them,
                    // so it needs oBrowse and both commands to exist already.
                    if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");
                    dtDetail = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    dtDetail.TableName = "tbDetail";

                    if (DataSourceReport.Tables.Contains("tbTotalBalance")) DataSourceReport.Tables.Remove("tbTotalBalance");
                    dtDuDC = StartupBase.SysObj.ExcuteReader(cmdDuDC).Tables[0].Copy();
                    dtDuDC.TableName = "tbTotalBalance";

                    // The grid gets the new view before the summaries are cleared and rebuilt
                    // below, so the reload does not leave duplicate summary rows.
                    oBrowse.frmBrw.oBrowse.DataSource = dtDetail.DefaultView;
                    DataSourceReport.Tables.Add(dtDetail);
                    DataSourceReport.Tables.Add(dtDuDC);
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
                ;
                
                // The summary rows below run in this order: an opening label, four opening
                // amounts, a period-total label with sums, then a closing label and four closing
                // amounts.
                string StrSoDuDauKy = string.Empty;
                string StrSoDuDauKy_No = string.Empty;
                string StrSoDuDauKy_Co = string.Empty;
                if (StartupBase.M_LAN.Equals("V"))
                {
                    StrSoDuDauKy = "Số dư đầu kỳ:";
                    StrSoDuDauKy_No = "Số dư nợ đầu kỳ:";
                    StrSoDuDauKy_Co = "Số dư có đầu kỳ:";
                }
                else
                {
                    StrSoDuDauKy = "Opening balance:";
                    StrSoDuDauKy_No = "Opening debit balance:";
                    StrSoDuDauKy_Co = "Opening credit balance:";
                }

                // The label depends on the balance sign. If the debit balance is above 0 the debit
                // label is used, otherwise a credit balance above 0 gives the credit label,
                // otherwise the plain label. For example, a debit of 0 with a credit of 500 gives
                // "Opening credit balance:".
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai_eng",
                    StringFormat = Convert.ToDouble(dtDuDC.Rows[0]["Du_no_dau_ky"]) > 0 ? StrSoDuDauKy_No : 
                    Convert.ToDouble(dtDuDC.Rows[0]["Du_co_dau_ky"]) > 0 ? StrSoDuDauKy_Co : StrSoDuDauKy,
                    Calculator = new ValueSummaryCalculator()

                });

                SummaryDefinition sumvalue_ps_no = new SummaryDefinition();
                sumvalue_ps_no.SourceFieldName = "ps_no";
                // The amount is formatted into the StringFormat text itself with the M_IP_TIEN
                // pattern. For example, 1500 with #,##0 shows as 1,500, zero still shows, and a
                // negative value shows as a blank space.
                sumvalue_ps_no.StringFormat = (Convert.ToDouble(dtDuDC.Rows[0]["Du_no_dau_ky"]) >= 0) ?  
                    Convert.ToDouble(dtDuDC.Rows[0]["Du_no_dau_ky"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString()) : " ";
                sumvalue_ps_no.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumvalue_ps_no);

                SummaryDefinition sumvalue_ps_co = new SummaryDefinition();
                sumvalue_ps_co.SourceFieldName = "ps_co";
                sumvalue_ps_co.StringFormat= (Convert.ToDouble(dtDuDC.Rows[0]["Du_co_dau_ky"]) >= 0) ?  
                    Convert.ToDouble(dtDuDC.Rows[0]["Du_co_dau_ky"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString()) : " ";
                sumvalue_ps_co.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumvalue_ps_co);


                SummaryDefinition sumvalue_ps_no_nt = new SummaryDefinition();
                sumvalue_ps_no_nt.SourceFieldName = "ps_no_nt";
                // Foreign-currency amounts use the M_IP_TIEN_NT pattern instead of M_IP_TIEN.
                sumvalue_ps_no_nt.StringFormat = (Convert.ToDouble(dtDuDC.Rows[0]["Du_no_dau_ky_nt"]) >= 0) ?
                    Convert.ToDouble(dtDuDC.Rows[0]["Du_no_dau_ky_nt"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString()) : " ";
                sumvalue_ps_no_nt.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumvalue_ps_no_nt);


                SummaryDefinition sumvalue_ps_co_nt = new SummaryDefinition();
                sumvalue_ps_co_nt.SourceFieldName = "ps_co_nt";
                sumvalue_ps_co_nt.StringFormat = (Convert.ToDouble(dtDuDC.Rows[0]["Du_co_dau_ky_nt"]) >= 0) ?
                    Convert.ToDouble(dtDuDC.Rows[0]["Du_co_dau_ky_nt"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString()) : " ";
                sumvalue_ps_co_nt.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumvalue_ps_co_nt);

                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai_eng",
                    StringFormat = StartupBase.M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ:" : "Total arising amount:",
                    Calculator = new ValueSummaryCalculator()

                });

                // Builds the format string by wrapping the option in braces, so a #,##0 option
                // gives {0:#,##0}, and sums the debit and credit columns.
                oBrowse.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN") + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN_NT") + "}", SummaryCalculator.Sum);

                string StrSoDuCuoiKy=string.Empty;
                string StrSoDuCuoiKy_No = string.Empty;
                string StrSoDuCuoiKy_Co = string.Empty;

                if (StartupBase.M_LAN.Equals("V"))
                {
                    StrSoDuCuoiKy = "Số dư cuối kỳ:";
                    StrSoDuCuoiKy_No = "Số dư nợ cuối kỳ:";
                    StrSoDuCuoiKy_Co = "Số dư có cuối kỳ:";
                }
                else
                {
                    StrSoDuCuoiKy = "Closing balance:";
                    StrSoDuCuoiKy_No = "Closing debit balance:";
                    StrSoDuCuoiKy_Co = "Closing credit balance:";
                }


                // The closing label uses the same sign rules as the opening label, applied to the
                // closing balances.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = StartupBase.M_LAN.Equals("V") ? "dien_giai" : "dien_giai_eng",
                    StringFormat = Convert.ToDouble(dtDuDC.Rows[0]["Du_no_cuoi_ky"]) > 0 ? StrSoDuCuoiKy_No : 
                    Convert.ToDouble(dtDuDC.Rows[0]["Du_co_cuoi_ky"]) > 0 ? StrSoDuCuoiKy_Co : StrSoDuCuoiKy,
                    Calculator = new ValueSummaryCalculator()
                });
                
               
                SummaryDefinition sumvalue_ps_no_cuoi_ky = new SummaryDefinition();
                sumvalue_ps_no_cuoi_ky.SourceFieldName = "ps_no";
                sumvalue_ps_no_cuoi_ky.StringFormat = (Convert.ToDouble(dtDuDC.Rows[0]["Du_no_cuoi_ky"]) >= 0) ? 
                    Convert.ToDouble(dtDuDC.Rows[0]["Du_no_cuoi_ky"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN") .ToString()) : " ";
                sumvalue_ps_no_cuoi_ky.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumvalue_ps_no_cuoi_ky);

                SummaryDefinition sumvalue_ps_co_cuoi_ky = new SummaryDefinition();
                sumvalue_ps_co_cuoi_ky.SourceFieldName = "ps_co";
                sumvalue_ps_co_cuoi_ky.StringFormat = (Convert.ToDouble(dtDuDC.Rows[0]["Du_co_cuoi_ky"]) >= 0) ? 
                    Convert.ToDouble(dtDuDC.Rows[0]["Du_co_cuoi_ky"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString()) : " ";
                sumvalue_ps_co_cuoi_ky.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumvalue_ps_co_cuoi_ky);

                SummaryDefinition sumvalue_ps_no_cuoi_ky_nt = new SummaryDefinition();
                sumvalue_ps_no_cuoi_ky_nt.SourceFieldName = "ps_no_nt";
                sumvalue_ps_no_cuoi_ky_nt.StringFormat = (Convert.ToDouble(dtDuDC.Rows[0]["Du_no_cuoi_ky_nt"]) >= 0) ? 
                    Convert.ToDouble(dtDuDC.Rows[0]["Du_no_cuoi_ky_nt"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString()) : " ";
                sumvalue_ps_no_cuoi_ky_nt.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumvalue_ps_no_cuoi_ky_nt);


                SummaryDefinition sumvalue_ps_co_cuoi_ky_nt = new SummaryDefinition();
                sumvalue_ps_co_cuoi_ky_nt.SourceFieldName = "ps_co_nt";
                sumvalue_ps_co_cuoi_ky_nt.StringFormat = (Convert.ToDouble(dtDuDC.Rows[0]["Du_co_cuoi_ky_nt"]) >= 0) ? 
                    Convert.ToDouble(dtDuDC.Rows[0]["Du_co_cuoi_ky_nt"]).ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString()) : " ";
                sumvalue_ps_co_cuoi_ky_nt.Calculator = new ValueSummaryCalculator();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(sumvalue_ps_co_cuoi_ky_nt);

                // Only the first load shows the grid. ShowDialog blocks until the grid closes, and
                // only then is the search form closed.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ARSO1NCC_1";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reloads the grid from the search form's current controls. KindEx is false only when the
        /// report-template value is "1". The detail value must parse as an integer or int.Parse
        /// throws, and this handler has no catch of its own.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindEx = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1")) KindEx = false;
            CallGridVouchers(false, _frmSearch.txtAccount.Text.Trim(), _frmSearch.txtCustomer.Text.Trim(), _frmSearch.lblNameCustomer.Text.Trim(), _frmSearch.TxtStartDateTime.Value,
                                _frmSearch.TxtEndDateTime.Value, int.Parse(_frmSearch.cbChiTietTheoHH.Value.ToString()), KindEx, _frmSearch.txtma_dvcs.Text.Trim(),_frmSearch.GetFilter());
        }

        /// <summary>
        /// Picks the column layout for the grid. The language decides between the Vbrowse and
        /// Ebrowse columns, and KindReport picks column 1 or 2. The text is split on '|', and part
        /// 0 is used when KindDetail is 0, part 1 otherwise; for "a|b" with KindDetail 2 the result
        /// is "b".
        /// </summary>
        public static string GetTableShow(int KindReport, int KindDetail)
        {
            string tableShow = string.Empty;
            // Reads M_LAN again and upper-cases it, so "v" also selects the Vietnamese layouts.
            string LANG = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (LANG)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] mang_tableshow = CommandInfo["Vbrowse1"].ToString().Split('|');
                            // If the layout text has no '|', a non-zero KindDetail indexes past
                            // the end and throws.
                            tableShow = KindDetail == 0 ? mang_tableshow[0] : mang_tableshow[1];
                            break;
                        case 2:
                            string[] mang_tableshow2 = CommandInfo["Vbrowse2"].ToString().Split('|');
                            tableShow = KindDetail == 0 ? mang_tableshow2[0] : mang_tableshow2[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] mang_tableshow = CommandInfo["Ebrowse1"].ToString().Split('|');
                            tableShow = KindDetail == 0 ? mang_tableshow[0] : mang_tableshow[1];
                            break;
                        case 2:
                            string[] mang_tableshow2 = CommandInfo["Ebrowse2"].ToString().Split('|');
                            tableShow = KindDetail == 0 ? mang_tableshow2[0] : mang_tableshow2[1];
                            break;
                    }
                    break;
            }

            // Any KindReport other than 1 or 2 leaves this as an empty string.
            return tableShow;
        }

        /// <summary>
        /// Counts the dmdvcs rows that have a non-null ma_dvcs, since COUNT on a column skips
        /// nulls; the scalar result is parsed through its string form.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand cmdDVCS = new SqlCommand();
            cmdDVCS.CommandType = CommandType.Text;
            cmdDVCS.CommandText = "Select count(ma_dvcs) From dmdvcs";
            int soDVCS= int.Parse(StartupBase.SysObj.ExcuteScalar(cmdDVCS).ToString());
            return soDVCS;
        }

    }


}
