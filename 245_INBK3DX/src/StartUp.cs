/*
 * Runs the report module. Run loads options and the command row for Menu_Id, builds the one-row
 * dtInfo header table, and shows FormLoc modally when the command row exists. FormLoc then calls
 * CallGridVouchers with isFirstLoad true, which runs the stored procedure, shows the results in a
 * modal FormBrowse grid and shuts the application down when the grid closes. Ctrl+R re-runs the
 * same command to refresh the grid, and F7 previews a report of the rows whose ftag is '1'. The
 * methods share state through static fields: cmd, DataSourceReport, oBrowse, _frmLoc and
 * CommandInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using LorlaNor.SM;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmReport;
using SmErrorLib;
using System.Data.Common;
using LorlaNor;
namespace INBK3DX
{
    class StartUp : StartupBase
    {
        #region Khai báo
        /// <summary>
        /// After each load it holds tbTong (totals), tbMain (detail rows) and a copy of TbInfo.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DataTable dtInfo;
        public static string sqlTableView = "v_INBK3X";
        private static FormLoc _frmLoc;
        private static FormBrowse oBrowse;
        /// <summary>
        /// The command is static. Its parameters are added only on the first load, and a refresh
        /// executes it again as it stands.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        static DataRow CommandInfo;
        public static string TableName = "ct70";
        #endregion
        #region CCDC
        private static string SIP_TIEN;
        private static string SIP_SL;
        public static DateTime M_NGAY_KY1;
        public static string M_ma_nt0;
        #endregion
        #region 12/07/2012
        private static string SIP_TIEN_NT;
        #endregion
        public override void Run()
        {
            Namespace = "INBK3DX";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // The command row supplies store_proc, bar/bar2, the browse layout names and
                // rep_file. When it is null, no dialog is shown and Run returns.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                dtInfo.Columns.Add("ma_vt");
                dtInfo.Columns.Add("ten_vt");
                dtInfo.Columns.Add("ten_vt2");
                dtInfo.Columns.Add("dvt");
                // These option strings are the number formats used later for the quantity and
                // amount totals.
                SIP_TIEN = (string)SysObj.GetOption("M_IP_TIEN");
                SIP_TIEN_NT = (string)SysObj.GetOption("M_IP_TIEN_NT");
                SIP_SL = (string)SysObj.GetOption("M_IP_SL");
                // The row starts with today's date and empty item fields; FormLoc overwrites it
                // before loading.
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date, "", "", "", "");
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup is shown in a message box instead of being thrown.
                System.Windows.MessageBox.Show(ex.Message);
            }

        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // The refresh reads the filter and layout choice from the hidden FormLoc instance.
            string filter = _frmLoc.GetFilter();
            CallGridVouchers(false, filter, int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
        }
        public static void CallGridVouchers(bool isFirstLoad, string filter, int KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    string View = CommandInfo["store_proc"].ToString();
                    // When a customer code is entered, ",1" is passed as a third argument. The
                    // text then reads, for example, "Exec X  @condition, @pGroup,1".
                    cmd.CommandText = "Exec " + View + "  @condition, @pGroup" + (string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text.Trim()) ? "" : ",1");
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@pGroup", SqlDbType.NVarChar).Value = "ma_nx";
                    // The result must have at least two tables: the first holds the totals and the
                    // second the detail rows.
                    DataSourceReport = (DataSet)SysObj.ExcuteReader(cmd);
                    DataSourceReport.Tables[0].TableName = "tbTong";
                    DataSourceReport.Tables[1].TableName = "tbMain";
                    // A copy is added because a DataTable can belong to only one DataSet, and
                    // dtInfo is added again on every refresh.
                    DataSourceReport.Tables.Add(dtInfo.Copy());
                    #region 12/07/2012
                    string M_ReportFileName = (M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim());
                    string M_ReportFileName2 = (M_LAN.Equals("V") ? CommandInfo["VBrowse2"].ToString().Trim() : CommandInfo["EBrowse2"].ToString().Trim());
                    // KindReport 0 uses the VBrowse1/EBrowse1 layout; any other value uses
                    // VBrowse2/EBrowse2.
                    if (KindReport == 0)
                    {
                        oBrowse = new FormBrowse(SysObj, DataSourceReport.Tables["tbMain"].DefaultView, M_ReportFileName);
                    }
                    else
                    {
                        oBrowse = new FormBrowse(SysObj, DataSourceReport.Tables["tbMain"].DefaultView, M_ReportFileName2);
                    }
                    #endregion


                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);


                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    // Row colouring is tied to the ftag column, the same column the F7 preview
                    // filters on.
                    oBrowse.SetRowColorByTag("ftag", "0");
                }
                else
                {
                    // The active record index is saved so it can be restored after rebinding; -1
                    // means no record was active.
                    int m_Index = -1;
                    if (oBrowse.ActiveRecord != null)
                    {
                        m_Index = oBrowse.ActiveRecord.Index;
                    }
                    DataSourceReport.Tables.Clear();
                    DataSourceReport = (DataSet)SysObj.ExcuteReader(cmd);
                    DataSourceReport.Tables[0].TableName = "tbTong";
                    DataSourceReport.Tables[1].TableName = "tbMain";
                    DataSourceReport.Tables.Add(dtInfo.Copy());

                    oBrowse.frmBrw.oBrowse.DataSource = DataSourceReport.Tables["tbMain"].DefaultView;
                    // The old summary definitions are cleared and rebuilt before the totals below
                    // are set again.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    // The restore is queued at Background priority so it runs after the grid has
                    // taken the new data. The index is capped at the last record, so index 7 with
                    // 5 records becomes 4.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(
                         new Action(() =>
                         {
                             if (oBrowse.DataGrid.Records.Count > 0)
                             {
                                 if (m_Index > oBrowse.DataGrid.Records.Count - 1)
                                 {
                                     m_Index = oBrowse.DataGrid.Records.Count - 1;
                                 }
                                 if (m_Index >= 0)
                                     oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[m_Index];
                             }

                         }),
                         System.Windows.Threading.DispatcherPriority.Background
                    );
                }
                #region 12/07/2012
                // The totals come from the first row of tbTong and are formatted with the option
                // strings. Any layout other than 0 also shows tien_nt.
                if (KindReport == 0)
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "so_luong", "tien" },
                        new string[] { (M_LAN.Equals("V") ? "Tổng cộng: " : "Total: "), DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_sl"]).ToString(SIP_SL), DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_tien"]).ToString(SIP_TIEN) });
                }
                else
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "so_luong", "tien", "tien_nt" },
                        new string[] { (M_LAN.Equals("V") ? "Tổng cộng: " : "Total: "), DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_sl"]).ToString(SIP_SL), DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_tien"]).ToString(SIP_TIEN), DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_tien_nt"]).ToString(SIP_TIEN_NT) });
                }
                #endregion
                // Only the first load shows the grid. ShowDialog blocks until the grid closes, and
                // then the application ends.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INBK3DX_1";
                    oBrowse.ShowDialog();
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // Errors during loading or refreshing are passed to ErrorLog.CatchMessage, not
                // rethrown.
                ErrorLog.CatchMessage(ex);
            }

        }
        #region 12/07/2012
        /// <summary>
        /// Null or unparsable values give 0. DBNull's text is empty, so a missing total also shows
        /// as 0.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
            {
                decimal.TryParse(value.ToString(), out result);
            }
            return result;
        }
        #endregion
        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The preview works on a copy, so the row filter and the filtered copy never change
            // what the grid shows.
            DataSet copyData = DataSourceReport.Copy();
            copyData.Tables["tbMain"].DefaultView.RowFilter = "ftag = '1'";
            ReportManager mReports = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref copyData, "tbMain");
            mReports.Preview(copyData);
            SysFunc.ResetFilter(ref copyData, "tbMain");
        }
    }
}
