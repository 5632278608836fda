/*
 * Drives the report: Run loads the command row for the menu id and the number formats, then shows
 * the filter dialog modally. When the user confirms, the dialog calls CallGridVouchers. It runs
 * the command's stored procedure and opens a browse grid over the detail table, with totals from
 * the summary table. It also wires F7 to a print preview and Ctrl+R to a reload. All state lives
 * in static fields shared by these handlers, so the first load must run before any reload or
 * preview. A standalone process shuts down once the windows close; under the host process it only
 * returns.
 */
#region Namespace

using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using System;
using LorlaNor.SM.FormBrowse;

#endregion Namespace

namespace COSXLT.COTHE_GTSP2
{
    class StartUp : StartupBase
    {
        #region Members

        /// <summary>
        /// Result of the last load: table 0 holds the totals row, table 1 the detail rows shown in
        /// the grid, and a copy of tbInfo is appended after them.
        /// </summary>
        public static DataSet DataSource = new DataSet();
        /// <summary>
        /// Built by FrmLoc on OK before CallGridVouchers runs; a copy of it goes into each loaded
        /// DataSource.
        /// </summary>
        public static DataTable tbInfo;
        public static FrmLoc _frmSearch;
        public static FormBrowse oBrowse;
        /// <summary>
        /// Command row for Menu_Id; its store_proc, rep_file, bar/bar2 and browse columns choose
        /// the procedure, report file, titles and grid layout.
        /// </summary>
        public static DataRow CommandInfo;
        public static object Year = string.Empty;
        public static object Month = string.Empty;
        public static object Ma_px = string.Empty;
        public static string Condition = string.Empty;
        public static string M_ma_nt0;
        public static DateTime M_NGAY_KY1;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        /// <summary>
        /// Stays -1 until the first load sets it to 1 or 2; it selects both the grid layout and the
        /// report form.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// Built once on the first load and re-executed with the same parameter values on each
        /// reload.
        /// </summary>
        private static SqlCommand cmd;
        #endregion Members

        #region Run

        public override void Run()
        {
            Namespace = "COSXLT.COTHE_GTSP2";
            try
            {
                #region Set infor command

                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3160, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // When hosted in ZalnoVel it only returns, so the host keeps running. A
                    // standalone process exits.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                #endregion Set infor command
                // Format strings for money and price amounts, in base and foreign currency, used
                // when the grid totals are formatted.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
                M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();
                // ShowDialog blocks until the search form closes, which CallGridVouchers does
                // after the browse window returns.
                _frmSearch = new FrmLoc();
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                _frmSearch.ShowDialog();
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion Run

        /// <summary>
        /// First load saves the filter values, builds the command and opens the browse grid
        /// modally; a reload reruns the saved command and rebinds the grid that is already open.
        /// </summary>
        public static void CallGridVouchers(Boolean isFirstLoad, object year, object month, string AdvFilter, Boolean KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    // KindReport true gives 1 and false gives 2.
                    KindStyleReport = KindReport ? 1 : 2;
                    Condition = AdvFilter;
                    Year = year;
                    Month = month;
                    cmd = new SqlCommand();
                    // Only the text before the first '|' of store_proc names the procedure; the
                    // year, period and filter go in as VarChar parameters.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0]+" @Year,@Period,@Filter";
                    cmd.Parameters.Add("@Year", SqlDbType.VarChar).Value = Year;
                    cmd.Parameters.Add("@Period", SqlDbType.VarChar).Value = Month;
                    cmd.Parameters.Add("@Filter", SqlDbType.VarChar).Value = AdvFilter;
                    DataSource = SysObj.ExcuteReader(cmd);
                    // With two result tables the info copy lands at index 2; a copy is needed
                    // because a DataTable can belong to only one DataSet.
                    DataSource.Tables.Add(tbInfo.Copy());
                    oBrowse = new FormBrowse(SysObj, DataSource.Tables[1].DefaultView, GetTableShow(KindStyleReport));
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                    // Rows whose ftage column is "1" get the tagged row colour.
                    oBrowse.SetRowColorByTag("ftage", "1");
                }
                else
                {
                    // Reuses cmd with the year, period and filter stored on the first load; the
                    // arguments passed to this call don't change it.
                    DataSource = SysObj.ExcuteReader(cmd);
                    DataSource.Tables.Add(tbInfo.Copy());
                    oBrowse.frmBrw.oBrowse.DataSource = DataSource.Tables[1].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
                // Grid columns are paired by position with totals from the first row of table 0.
                // Amount columns use M_IP_TIEN, gia uses M_IP_GIA, and the _nt columns use the
                // foreign-currency formats. An empty table 0 throws here, and the catch logs it.
                oBrowse.AddValueSummary(new[]{"tien_dk","tien_ps","gt_ddck","gia_sx","gia",
                                                 "tien_dk_nt","tien_ps_nt","gt_ddck_nt","gia_sx_nt" ,"gia_nt"},
                                            new[]{DecimalTryParse(DataSource.Tables[0].Rows[0]["t_tien_dk"]).ToString(M_IP_TIEN),
                                                  DecimalTryParse(DataSource.Tables[0].Rows[0]["t_tien_ps"]).ToString(M_IP_TIEN),
                                                  DecimalTryParse(DataSource.Tables[0].Rows[0]["t_gt_ddck"]).ToString(M_IP_TIEN),
                                                  DecimalTryParse(DataSource.Tables[0].Rows[0]["t_gia_sx"]).ToString(M_IP_TIEN),
                                                  DecimalTryParse(DataSource.Tables[0].Rows[0]["t_gia" ]).ToString(M_IP_GIA),
                                                  DecimalTryParse(DataSource.Tables[0].Rows[0]["t_tien_dk_nt"]).ToString(M_IP_TIEN_NT),
                                                  DecimalTryParse(DataSource.Tables[0].Rows[0]["t_tien_ps_nt"]).ToString(M_IP_TIEN_NT),
                                                  DecimalTryParse(DataSource.Tables[0].Rows[0]["t_gt_ddck_nt"]).ToString(M_IP_TIEN_NT),
                                                  DecimalTryParse(DataSource.Tables[0].Rows[0]["t_gia_sx_nt"]).ToString(M_IP_TIEN_NT),
                                                  DecimalTryParse(DataSource.Tables[0].Rows[0]["t_gia_nt"]).ToString(M_IP_GIA_NT)});
                // Only the first load shows the grid; a reload returns to the browse window that
                // is already open.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COSXLT.COTHE_GTSP2_1";
                    oBrowse.ShowDialog();
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    // Closing the search form here ends the ShowDialog call in Run.
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                // On a failed first load the search form is closed so that Run's ShowDialog
                // returns.
                if (isFirstLoad && _frmSearch != null)
                    _frmSearch.Close();
            }
        }

        /// <summary>
        /// Ctrl+R reloads using the search form's current boxes and the saved layout, with 1
        /// mapping back to true.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, _frmSearch.txtNam.Value, _frmSearch.txtKy.Value, _frmSearch.GetAdvFilter(), KindStyleReport == 1 ? true : false);
        }
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }
        /// <summary>
        /// Previews a copy of DataSource so the grid keeps all its rows, using the rep_file report
        /// and the saved layout.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager report = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            var df = new DataSet();
            df = DataSource.Copy();
            // Rows of table 1 whose stt is null are removed from the copy: the filter narrows the
            // view to them, and deleting from the last index down keeps the lower indexes valid as
            // deleted rows leave the view.
            df.Tables[1].DefaultView.RowFilter = "stt is null";
            for (var i = df.Tables[1].DefaultView.Count - 1; i >= 0; i--)
            {
                df.Tables[1].DefaultView.Delete(i);
            }
            // The filter is cleared so the preview sees every remaining row.
            df.Tables[1].DefaultView.RowFilter = "";
            report.Preview(df);
        }
        /// <summary>
        /// Returns the grid layout: Vbrowse1 or Vbrowse2 when the language option is V, Ebrowse1 or
        /// Ebrowse2 otherwise, taking the text before the first '|'. Any kind other than 1 or 2
        /// gives an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
            {
                string Table = string.Empty;
                switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
                {
                    case "V":
                        switch (KindReport)
                        {
                            case 1:
                                Table = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                                break;
                            case 2:
                                Table = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                                break;
                        }
                        break;
                    default:
                        switch (KindReport)
                        {
                            case 1:
                                Table = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                                break;
                            case 2:
                                Table = CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                                break;
                        }
                        break;
                }
                return Table;
            }
        /// <summary>
        /// Null, or a value whose text doesn't parse as a decimal, such as DBNull, yields 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal decValue = 0;
            if (value != null) decimal.TryParse(value.ToString(), out decValue);
            return decValue;
        }
    }
}
