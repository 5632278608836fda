/*
 * Runs the report module. Run reads the command configuration and options, prepares the one-row
 * dtInfo table and opens FormLoc modally, and the form's OK button calls CallGridVouchers. The
 * first call executes the configured stored procedure with the filter and names the returned
 * tables. It then builds a read-only FormBrowse over the detail rows with a totals row, wires F7
 * to report preview and Ctrl+R to a refresh, shows the window and shuts down when it closes.
 * Static fields carry cmd, DataSourceReport, oBrowse and _frmLoc between calls, so a refresh needs
 * a completed first load.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace INBK3X
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// After each load this holds tbTong from the first result set, tbMain from the second, and
        /// a copy of dtInfo named TbInfo.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DataTable dtInfo;
        public static string sqlTableView = "v_INBK3X";
        static FormBrowse oBrowse;
        static SqlCommand cmd = new SqlCommand();
        static DataRow CommandInfo;
        public static string TableName = "ct70";
        public static DateTime M_NGAY_KY1;
        public static string M_ma_nt0;
        static FormLoc _frmLoc;
        static string M_MA_DVCS;
        /// <summary>
        /// Format strings passed to decimal.ToString for the tien, sl and tien_nt totals.
        /// </summary>
        static string SIP_TIEN;
        static string SIP_SL;
        static string SIP_TIEN_NT;
        public override void Run()
        {
            Namespace = "INBK3X";
            try
            {
                // When CommandInfo is null the filter form is never shown and Run returns with no
                // window open; any setup exception is shown in a message box.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                dtInfo.Columns.Add("ma_vt");
                dtInfo.Columns.Add("ten_vt");
                dtInfo.Columns.Add("ten_vt2");
                dtInfo.Columns.Add("dvt");
                SIP_TIEN = (string)SysObj.GetOption("M_IP_TIEN");
                SIP_TIEN_NT = (string)SysObj.GetOption("M_IP_TIEN_NT");
                SIP_SL = (string)SysObj.GetOption("M_IP_SL");
                // Both dates start as today. FormLoc overwrites all six columns before
                // CallGridVouchers runs.
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date, "", "", "");
                if (CommandInfo != null)
                {
                    M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                    M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString();
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    _frmLoc.txtma_dvcs.Text = M_MA_DVCS;
                    // ShowDialog blocks here; the rest of the flow runs from the form's button
                    // handlers.
                    _frmLoc.ShowDialog();
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reads the condition again from the hidden filter form and takes the refresh path, so
            // the browse window is reused rather than rebuilt.
            string Filter = _frmLoc.GetFilter();
            CallGridVouchers(false, Filter, int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
        }
        /// <summary>
        /// Hàm để gọi Grid chứng từ
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string filter, int KindReport)
        {
            try
            {
                // fill the data
                if (isFirstLoad)
                {
                    string Proc = CommandInfo["store_proc"].ToString();
                    // The text becomes "Exec <proc>  @condition, @pGroup". A third argument of 1
                    // is appended only when a customer code was entered, and the parameters are
                    // added on this path only.
                    cmd.CommandText = "Exec " + Proc + @"  @condition, @pGroup" + (string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text.Trim())? "" : ",1" );
                  
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@pGroup", SqlDbType.NVarChar).Value = "ma_kh";
                    DataSourceReport = SysObj.ExcuteReader(cmd);

                    #region Update date for DataSourceReport
                    // The procedure must return at least two result sets; with fewer, the indexing
                    // throws and the catch below logs it.
                    DataSourceReport.Tables[0].TableName = "tbTong";
                    DataSourceReport.Tables[1].TableName = "tbMain";
                    // A copy is added because a DataTable can belong to only one DataSet, and
                    // dtInfo is reused on every load.
                    DataSourceReport.Tables.Add(dtInfo.Copy());
                    #endregion

                    #region Init oBrowse

                    string columnList = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
                    string columnList2 = M_LAN.Equals("V") ? CommandInfo["VBrowse2"].ToString().Trim() : CommandInfo["EBrowse2"].ToString().Trim();

                    DataSourceReport.Tables["tbMain"].DefaultView.Sort = "ma_kh asc";

                    // KindReport 0 uses the first browse column list; any other value uses the
                    // second.
                    if (KindReport == 0)
                    {

                        oBrowse = new FormBrowse(SysObj, DataSourceReport.Tables["tbMain"].DefaultView, columnList);
                    }
                    else
                    {
                        oBrowse = new FormBrowse(SysObj, DataSourceReport.Tables["tbMain"].DefaultView, columnList2);
                    }
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    #endregion
                }
                else
                {
                    // The refresh re-executes the same cmd object, with the text and parameters
                    // set during the first load.
                    DataSourceReport.Tables.Clear();
                    DataSourceReport = SysObj.ExcuteReader(cmd);

                    #region Update date for DataSourceReport
                    DataSourceReport.Tables[0].TableName = "tbTong";
                    DataSourceReport.Tables[1].TableName = "tbMain";
                    DataSourceReport.Tables.Add(dtInfo.Copy());
                    #endregion


                    DataSourceReport.Tables["tbMain"].DefaultView.Sort = "ma_kh asc";


                    oBrowse.frmBrw.oBrowse.DataSource = DataSourceReport.Tables["tbMain"].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }

                // Runs on both paths so the row colouring and totals follow the freshly loaded
                // data.
                oBrowse.SetRowColorByTag("ftag", "0");
                // The so_ct cell carries the label and the other cells carry the totals from row 0
                // of tbTong. Layout 0 shows three cells, and other layouts add tien_nt. A null
                // total shows as 0 through DecimalTryParse.
                if (KindReport == 0)
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "so_luong", "tien" },
                        new string[] { M_LAN.Equals("V") ? "Tổng cộng: " : "Total: ",
                                       DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_sl"]).ToString(SIP_SL),
                                       DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_tien"]).ToString(SIP_TIEN)});
                }
                else
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "so_luong", "tien", "tien_nt" },
                       new string[] { M_LAN.Equals("V") ? "Tổng cộng: " : "Total: ",
                                       DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_sl"]).ToString(SIP_SL),
                                       DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_tien"]).ToString(SIP_TIEN),
                                       DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_tien_nt"]).ToString(SIP_TIEN_NT) });

                }


                if (isFirstLoad)
                {
                    // ShowDialog returns only when the browse window closes, after which the
                    // application exits. Refreshes skip this block because the window is already
                    // open.
                    oBrowse.frmBrw.LanguageID = "INBK3X_1";
                    oBrowse.ShowDialog();
                    Application.Current.Shutdown();
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller continues either way.
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Returns 0 for null, for DBNull, whose string is empty, and for any text that
        /// decimal.TryParse rejects under the current culture; "abc" gives 0.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal TryParseDecimal = 0;
            if (value != null)
            {
                Decimal.TryParse(value.ToString(), out TryParseDecimal);
            }
            return TryParseDecimal;
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // Works on a copy so the ftag '1' RowFilter leaves the grid's view untouched. The
            // report named by rep_file previews the filtered copy, and the filter is reset
            // afterwards.
            DataSet _Tempt = DataSourceReport.Copy();
            _Tempt.Tables["tbMain"].DefaultView.RowFilter = "ftag = '1'";
            ReportManager _ReportManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref _Tempt, "tbMain");
            _ReportManager.Preview(_Tempt);
            LorlaNor.SysFunc.ResetFilter(ref _Tempt, "tbMain");
        }


    }
}
