/*
 * Runs a stock summary report. Run loads the command's metadata row and system settings, then
 * opens the search form modally. QueryData with isFirstLoad true runs the first stored procedure
 * and keeps the result as the only "tbDetail" table in DataSourceReport. It then shows it in a
 * read-only browse grid with totals and wires F5, F7 and Ctrl+R to it. Everything is shared
 * through static fields, so Run must come first (it sets CommandInfo and _frmSearch), and a first
 * load must come before any refresh or key handler (it sets oBrowse, cmd and the saved filter
 * values).
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using LorlaNor;
using SmReport;
using JalroTra;
using LorlaNor.SM.FormBrowse;

namespace Incd11
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Search form created in Run. Ctrl+R reads its controls, and QueryData closes it once the
        /// first browse dialog returns.
        /// </summary>
        private static FrmLoc _frmSearch;

        /// <summary>
        /// Holds at most one table, "tbDetail". QueryData swaps it on each load, and F7 passes it
        /// to the report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Main browse grid, built only on first load. A refresh rebinds its grid instead of
        /// creating a new one.
        /// </summary>
        private static FormBrowse oBrowse;
        /// <summary>
        /// Metadata row whose columns drive everything. store_proc holds two procedure names split
        /// by '|'. bar and bar2 hold titles, Vbrowse1/2 and Ebrowse1/2 hold '|'-separated layouts,
        /// and rep_file holds the report file.
        /// </summary>
        public static DataRow CommandInfo;
        public static int m_Tinh_dc = 1;

        /// <summary>
        /// Set to 0 when QueryData gets KReport true and 1 otherwise. It stays -1 until the first
        /// load. It picks the browse1 or browse2 layout column and is passed to ReportManager.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// Layout selector. In GetTableShow, values 1 to 3 pick the first, second or third '|'
        /// segment of the layout string.
        /// </summary>
        private static int KindPrint = -1;
        /// <summary>
        /// Condition, StartDate and EndDate are saved on first load so the F5 detail query can
        /// reuse them.
        /// </summary>
        private static string Condition = string.Empty;
        private static string StartDate = string.Empty;
        private static string EndDate = string.Empty;
        /// <summary>
        /// Read in Run from the M_NGAY_KY1 system variable. The cast throws if the value is not a
        /// DateTime, and Run's catch logs it.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string madvcs;
        public static string TableList = "v_INCD1";

        /// <summary>
        /// Built and filled on first load, then run again unchanged on each refresh. F5 builds its
        /// own local command instead.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
      
        /// <summary>
        /// Errors here, including a missing system variable, are logged through
        /// ErrorLog.CatchMessage rather than thrown. When GetCommandInfo returns null, no form is
        /// shown.
        /// </summary>
        public override void Run()
        {
            Namespace = "Incd11";
            try
            {
                #region GetSysVarSupport
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                #endregion

                if (CommandInfo != null)
                {
                    _frmSearch = new FrmLoc();

                    // M_LAN "V" takes the title from bar, and any other value takes it from bar2.
                    // Both pass through SysFunc.Cat_Dau.
                    _frmSearch.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    _frmSearch.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs the summary query and shows or refreshes the grid. All exceptions are logged and
        /// swallowed, so a failed load simply shows nothing.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object SDate, object EDate, string filter, string filterSD, bool KReport, int KPrint)
        {
            try
            {
                DataTable dt;

                if (isFirstLoad)
                {
                    KindStyleReport = KReport == true ? 0 : 1;
                    KindPrint = KPrint;
                    Condition = filter;
                    // A null SDate or EDate throws on ToString and lands in the catch. An empty
                    // text gives "", and any other value must be a DateTime, formatted as eight
                    // digits, year then month then day.
                    StartDate = string.IsNullOrEmpty(SDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)SDate);
                    EndDate = string.IsNullOrEmpty(EDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EDate);
                    // Takes the first '|' segment of store_proc as the procedure name. The six
                    // parameters are passed by position, so their order in this text must match
                    // the procedure's signature.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate , @EndDate , @Tinh_dc, @Condition,@Madvcs,@ConditionSD";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                    cmd.Parameters.Add("@Tinh_dc", SqlDbType.Int).Value = m_Tinh_dc;
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Condition;
                    cmd.Parameters.Add("@Madvcs", SqlDbType.NVarChar).Value = madvcs;
                    cmd.Parameters.Add("@ConditionSD", SqlDbType.NVarChar).Value = filterSD;
                    // Copy detaches the table from the DataSet that ExcuteReader returned. A
                    // DataTable can belong to only one DataSet, and adding it to DataSourceReport
                    // would otherwise throw.
                    dt = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    dt.TableName = "tbDetail";
                    // Removes the previous table first, because adding a second table named
                    // "tbDetail" throws a DuplicateNameException.
                    if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");
                    DataSourceReport.Tables.Add(dt);
                    // The column layout string comes from GetTableShow, chosen from the language,
                    // KindStyleReport and KindPrint.
                    oBrowse = new FormBrowse(SysObj, dt.DefaultView, GetTableShow(KindStyleReport, KindPrint));
                    // The handlers are attached only here, on the single browse object created by
                    // this first load.
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                }
                else
                {
                    // On a refresh the saved cmd runs again exactly as built on first load. The
                    // SDate, EDate, filter, filterSD, KReport and KPrint arguments are not read on
                    // this path.
                    if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");
                    dt = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    dt.TableName = "tbDetail";
                    // The new view is bound to the existing grid, and the table is then put back
                    // under the same "tbDetail" name.
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                    DataSourceReport.Tables.Add(dt);
                    // The old summary definitions are cleared because the summary calls below run
                    // on every load and would otherwise stack up.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }

                // Puts the total label under the item-name columns, in Vietnamese or English by
                // M_LAN.
                oBrowse.AddValueSummary(new[] { "ten_vt", "ten_vt2" }, new[] { M_LAN.Equals("V") ? "Tổng cộng:" : "Total:" });
                // Each format pattern comes from a system option. For example, if M_IP_SL held
                // "N2", the format would be "{0:N2}". Quantities, foreign-currency amounts and
                // local amounts each use their own option.
                oBrowse.AddTotalSummary(new[] { "ton_dau", "sl_nhap", "sl_xuat", "ton_cuoi" }, "{0:" + SysObj.GetOption("M_IP_SL") + "}", SummaryCalculator.Sum);
                oBrowse.AddTotalSummary(new[] { "du_dau_nt", "tien_nt_n", "tien_nt_x", "du_cuoi_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT") + "}", SummaryCalculator.Sum);
                
                oBrowse.AddTotalSummary(new[] { "du_dau", "tien_nhap", "tien_xuat", "du_cuoi" }, "{0:" + SysObj.GetOption("M_IP_TIEN") + "}", SummaryCalculator.Sum);
                // ShowDialog blocks until the browse is closed, and only then is the search form
                // closed.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Incd11_1";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Refreshes the main grid. A search-form template value of "1" maps to KReport false, and
        /// KPrint is fixed at 1. QueryData(false, ...) then runs the saved command again.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool a = true;
            if (_frmSearch.cbmau_bc.Value.ToString().Equals("1")) a = false;
            string filterSD;
            // GetFilter returns the main condition and gives back the second condition through
            // filterSD.
            string filter = _frmSearch.GetFilter(out filterSD);
            QueryData(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, filter, filterSD, a, 1);
        }
        /// <summary>
        /// Opens a per-item detail browse for the selected row, using the second stored procedure.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Returns with no action when no row is active or the active record is not a data
                // row.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;

                string ma_vt = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString();
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate , @EndDate , @Tinh_dc, @Condition,@Madvcs";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd.Parameters.Add("@Tinh_dc", SqlDbType.Int).Value = m_Tinh_dc;
                // The saved condition is narrowed to the selected item code. Single quotes are
                // doubled so the code stays inside the SQL literal, for example O'K becomes
                // 'O''K'. Only five parameters are sent here, with no @ConditionSD.
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Condition + " and ma_vt='" + ma_vt.Replace("'","''") + "'";
                cmd.Parameters.Add("@Madvcs", SqlDbType.NVarChar).Value = madvcs;
        
                // The detail layout comes from GetTable4DetailShow, using the KindStyleReport and
                // KindPrint saved at first load.
                FormBrowse _formDetail = new FormBrowse(SysObj, SysObj.ExcuteReader(cmd).Tables[0].DefaultView, GetTable4DetailShow(KindStyleReport, KindPrint));
                _formDetail.Esc += FormBrowse_Esc;
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiết phát sinh của vật tư " : "Details arising of the item ") + oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim() + " - " + (M_LAN.Equals("V") ? oBrowse.ActiveRecord.Cells["ten_vt"].Value.ToString().Trim() : oBrowse.ActiveRecord.Cells["ten_vt2"].Value.ToString().Trim()));

                // Four caption entries are added to dien_giai, in Vietnamese or English.
                _formDetail.AddValueSummary(new[] { "dien_giai" }, new[] { M_LAN.Equals("V") ? "Tồn đầu kỳ:" : "Opening balance:" });
                _formDetail.AddValueSummary(new[] { "dien_giai" }, new[] { M_LAN.Equals("V") ? "Nhập trong kỳ:" : "Receipt amount" });
                _formDetail.AddValueSummary(new[] { "dien_giai" }, new[] { M_LAN.Equals("V") ? "Xuất trong kỳ:" : "Issue amount" });
                _formDetail.AddValueSummary(new[] { "dien_giai" }, new[] { M_LAN.Equals("V") ? "Tồn cuối kỳ:" : "Closing balance" });

                // These figures are not computed from the detail rows. They are read from the
                // selected main-grid row (opening, receipts, closing, issues) and formatted with
                // the same quantity and amount options as the main grid.
                _formDetail.AddValueSummary(new[] { "sl_nhap" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_SL") + "}", oBrowse.ActiveRecord.Cells["ton_dau"].Value) });
                _formDetail.AddValueSummary(new[] { "tien_nhap" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN") + "}", oBrowse.ActiveRecord.Cells["du_dau"].Value) });
                _formDetail.AddValueSummary(new[] { "sl_nhap" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_SL") + "}", oBrowse.ActiveRecord.Cells["sl_nhap"].Value) });
                _formDetail.AddValueSummary(new[] { "tien_nhap" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN") + "}", oBrowse.ActiveRecord.Cells["tien_nhap"].Value) });
                _formDetail.AddValueSummary(new[] { "sl_nhap" }, new[] { " " });
                _formDetail.AddValueSummary(new[] { "tien_nhap" }, new[] { " " });
                _formDetail.AddValueSummary(new[] { "sl_nhap" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_SL") + "}", oBrowse.ActiveRecord.Cells["ton_cuoi"].Value) });
                _formDetail.AddValueSummary(new[] { "tien_nhap" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN") + "}", oBrowse.ActiveRecord.Cells["du_cuoi"].Value) });

                // Blank strings act as fillers in the issue columns.
                _formDetail.AddValueSummary(new[] { "sl_xuat" }, new[] { " " });
                _formDetail.AddValueSummary(new[] { "tien_xuat" }, new[] { " " });
                _formDetail.AddValueSummary(new[] { "sl_xuat" }, new[] { " " });
                _formDetail.AddValueSummary(new[] { "tien_xuat" }, new[] { " " });

                _formDetail.AddValueSummary(new[] { "sl_xuat" }, new[] { " " });
                _formDetail.AddValueSummary(new[] { "tien_xuat" }, new[] { " " });
                _formDetail.AddValueSummary(new[] { "sl_xuat" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_SL") + "}", oBrowse.ActiveRecord.Cells["sl_xuat"].Value) });
                _formDetail.AddValueSummary(new[] { "tien_xuat" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN") + "}", oBrowse.ActiveRecord.Cells["tien_xuat"].Value) });

                // Foreign-currency figures are added only when the main grid's layout contains a
                // tien_nt_n field.
                if (oBrowse.DataGrid.DefaultFieldLayout.Fields.Where(p => p.Name == "tien_nt_n").Count() > 0)
                {
                    _formDetail.AddValueSummary(new[] { "tien_nt_n" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT") + "}", oBrowse.ActiveRecord.Cells["du_dau_nt"].Value) });
                    _formDetail.AddValueSummary(new[] { "tien_nt_n" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT") + "}", oBrowse.ActiveRecord.Cells["tien_nt_n"].Value) });
                    _formDetail.AddValueSummary(new[] { "tien_nt_x" }, new[] { " " });
                    _formDetail.AddValueSummary(new[] { "tien_nt_x" }, new[] { " " });

                    _formDetail.AddValueSummary(new[] { "tien_nt_x" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT") + "}", oBrowse.ActiveRecord.Cells["tien_nt_x"].Value) });
                    _formDetail.AddValueSummary(new[] { "tien_nt_n" }, new[] { " " });
                    _formDetail.AddValueSummary(new[] { "tien_nt_n" }, new[] { string.Format("{0:" + SysObj.GetOption("M_IP_TIEN_NT") + "}", oBrowse.ActiveRecord.Cells["du_cuoi_nt"].Value) });
                }

                // Modal, so F5 returns only after the detail browse is closed.
                _formDetail.frmBrw.LanguageID = "Incd11_2";
                _formDetail.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Closes the window of the FormBrowse that raised the event.
        /// </summary>
        private static void _formDetail_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }
        private static void FormBrowse_Esc(object sender, EventArgs e)
        {
           
        }
        /// <summary>
        /// Previews the report named by rep_file in the KindStyleReport style. DSCopyWithFilter
        /// gets the main grid and DataSourceReport by reference for "tbDetail" before Preview reads
        /// the DataSet.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager reportManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            reportManager.Preview(DataSourceReport);
        }
        /// <summary>
        /// Picks the main grid's layout. Language "V" (case-insensitive here) uses the Vbrowse
        /// columns, and anything else uses Ebrowse. KindReport 0 uses column 1 and KindReport 1
        /// uses column 2, and KindPrint 1 to 3 takes segment KindPrint-1. For example, language E,
        /// KindReport 1 and KindPrint 2 give the second segment of Ebrowse2. Any other KindReport
        /// or KindPrint returns an empty string. A string with too few segments throws
        /// IndexOutOfRangeException, which QueryData's catch logs.
        /// </summary>
        public static string GetTableShow(int KindReport, int KindPrint)
        {
            string formatTable = String.Empty;
            string[] a;
            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            a = CommandInfo["Vbrowse1"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case 1:
                                    formatTable = a[0];
                                    break;
                                case 2:
                                    formatTable = a[1];
                                    break;
                                case 3:
                                    formatTable = a[2];
                                    break;
                            }
                            break;
                        case 1:
                            a = CommandInfo["Vbrowse2"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case 1:
                                    formatTable = a[0];
                                    break;
                                case 2:
                                    formatTable = a[1];
                                    break;
                                case 3:
                                    formatTable = a[2];
                                    break;
                            }
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            a = CommandInfo["Ebrowse1"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case 1:
                                    formatTable = a[0];
                                    break;
                                case 2:
                                    formatTable = a[1];
                                    break;
                                case 3:
                                    formatTable = a[2];
                                    break;
                            }
                            break;
                        case 1:
                            a = CommandInfo["Ebrowse2"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case 1:
                                    formatTable = a[0];
                                    break;
                                case 2:
                                    formatTable = a[1];
                                    break;
                                case 3:
                                    formatTable = a[2];
                                    break;
                            }
                            break;
                    }
                    break;
            }

            return formatTable;
        }
        /// <summary>
        /// Picks the F5 detail layout from the same column as GetTableShow. Only KindPrint 1 gives
        /// a result, the second segment, while the main grid uses the first. Every other KindPrint
        /// returns an empty string.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport, int KindPrint)
        {
            string formatTable = String.Empty;
            string[] a;
            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            a = CommandInfo["Vbrowse1"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case 1:
                                    formatTable = a[1];
                                    break;
                            }
                            break;
                        case 1:
                            a = CommandInfo["Vbrowse2"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case 1:
                                    formatTable = a[1];
                                    break;
                            }
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            a = CommandInfo["Ebrowse1"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case 1:
                                    formatTable = a[1];
                                    break;
                            }
                            break;
                        case 1:
                            a = CommandInfo["Ebrowse2"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case 1:
                                    formatTable = a[1];
                                    break;
                            }
                            break;
                    }
                    break;
            }

            return formatTable;
        }
    }
}
