/*
 * Drives the report. Run loads the menu's command row, prepares the one-row header table and the
 * number formats, then shows the filter form modally. Confirming that form calls CallGridVouchers
 * for the first load, which runs the menu's stored procedure, names its first two result sets
 * tbTong and tbMain, appends the header table and opens a browse grid; the application ends when
 * the grid closes. While the grid is open, CTRL_R reloads through the same method and F7 previews
 * the report from a copy. All state lives in static fields shared by these steps.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using System.Data;
using SysLib;
using System.Windows.Markup;
using System.Data.SqlClient;
using INBK4X.Properties;
using SmErrorLib;

namespace INBK4X
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Last query result: tbTong totals, tbMain detail rows and a TbInfo copy; replaced on
        /// every load.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static string tableList = "v_INBK4N";
        public static string TableName = "ct70";
        static FormBrowse oBrowse;
        /// <summary>
        /// Command row for Menu_Id: supplies store_proc, the browse layouts, titles and rep_file;
        /// when null, Run opens nothing.
        /// </summary>
        static DataRow CommandInfo;
        static string M_MA_DVCS;
        /// <summary>
        /// One-row header table with the filter dates and customer; FormLoc fills it before the
        /// first load, and every load appends a copy.
        /// </summary>
        public static DataTable dtInfo;
        public static DateTime M_NGAY_KY1;
        public static string M_ma_nt0;
        /// <summary>
        /// Built and parameterised on the first load; every refresh re-executes it unchanged.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public override void Run()
        {
            StartupBase.Namespace = "INBK4X";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                dtInfo.Columns.Add("ma_kh");
                dtInfo.Columns.Add("ten_kh");
                dtInfo.Columns.Add("ten_kh2");
                SIP_TIEN = (string)SysObj.GetOption("M_IP_TIEN");
                SIP_TIEN_NT = (string)SysObj.GetOption("M_IP_TIEN_NT");
                SIP_SL = (string)SysObj.GetOption("M_IP_SL");
                // Both dates start as today; only four values are given, so ten_kh2 starts as
                // DBNull.
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date, "", "");
                if (CommandInfo != null)
                {
                    M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                    M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                    M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString();
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    _frmLoc.txtma_dvcs.Text = M_MA_DVCS;
                    // Modal; the form's confirm handler hides it and calls CallGridVouchers, so
                    // the grid opens from inside this call.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception oe)
            {
                MessageBox.Show(oe.Message);
            }

        }


        static FormLoc _frmLoc;
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads with the filter form's current filter and chosen template.
            string filter = _frmLoc.GetFilter();
            CallGridVouchers(false, filter, int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
        }

        /// <summary>
        /// isFirstLoad builds the query and the grid; false reloads data into the existing grid.
        /// KindReport 0 picks the first layout and a three-column total, 1 the second layout plus a
        /// foreign-amount total, any other value the second layout and no total.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string filter, int KindReport)
        {

            try
            {
                if (isFirstLoad)
                {
                    string StoreProc = CommandInfo["store_proc"].ToString();
                    // Example: with store_proc P and a customer code entered, the text is "Exec P
                    // @condition, @pGroup,1"; without a code the ",1" is left off.
                    cmd.CommandText = "Exec " + StoreProc + "  @condition, @pGroup" + (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text.Trim()) ? ",1" : "");
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@pGroup", SqlDbType.NVarChar).Value = "ma_vt";
                    // The procedure must return at least two result sets; tbTong's first row must
                    // carry t_sl, t_tien and, for KindReport 1, t_tien_nt.
                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    DataSourceReport.Tables[0].TableName = "tbTong";
                    DataSourceReport.Tables[1].TableName = "tbMain";
                    DataSourceReport.Tables.Add(dtInfo.Copy());

                    string VBrowse = CommandInfo["VBrowse1"].ToString().Trim();
                    string VBrowse2 = CommandInfo["VBrowse2"].ToString().Trim();

                    if (!M_LAN.Equals("V"))
                    {
                        VBrowse = CommandInfo["EBrowse1"].ToString().Trim();
                        VBrowse2 = CommandInfo["EBrowse2"].ToString().Trim();
                    }
                    if (KindReport == 0)
                    {
                        oBrowse = new FormBrowse(StartupBase.SysObj, DataSourceReport.Tables["tbMain"].DefaultView, VBrowse);
                    }
                    else
                    {
                        oBrowse = new FormBrowse(StartupBase.SysObj, DataSourceReport.Tables["tbMain"].DefaultView, VBrowse2);
                    }
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    oBrowse.SetRowColorByTag("ftag", "0");

                }
                else
                {
                    // Refresh: reruns the shared command with the parameters bound on the first
                    // load, then rebinds the grid.
                    DataSourceReport.Tables.Clear();
                    DataSourceReport = StartupBase.SysObj.ExcuteReader(cmd);
                    DataSourceReport.Tables[0].TableName = "tbTong";
                    DataSourceReport.Tables[1].TableName = "tbMain";
                    DataSourceReport.Tables.Add(dtInfo.Copy());
                    oBrowse.frmBrw.oBrowse.DataSource = DataSourceReport.Tables["tbMain"].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }

                if (KindReport == 0)
                {
                    // The first value labels the so_ct column; each total is read from tbTong and
                    // formatted with its option string, and a missing or unparsable value shows as
                    // 0.
                    oBrowse.AddValueSummary(new string[] { "so_ct", "so_luong", "tien" },
                                              new string[] { M_LAN.Equals("V") ? "Tổng cộng: " : "Total: ",
                                                                     DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_sl"]).ToString(SIP_SL),
                                                                     DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_tien"]).ToString(SIP_TIEN)});
                }
                else if (KindReport == 1)
                {
                    oBrowse.AddValueSummary(new string[] { "so_ct", "so_luong", "tien", "tien_nt" },
                                              new string[] { M_LAN.Equals("V") ? "Tổng cộng: " : "Total: ",
                                                                     DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_sl"]).ToString(SIP_SL),
                                                                     DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_tien"]).ToString(SIP_TIEN),
                                                                     DecimalTryParse(DataSourceReport.Tables["tbTong"].Rows[0]["t_tien_nt"]).ToString(SIP_TIEN_NT)});
                }
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INBK4X_1";
                    // Blocks until the grid closes; then the application ends.
                    oBrowse.ShowDialog();
                    Application.Current.Shutdown();
                }
            }

            catch (Exception ex)
            {
                // Errors, such as a missing result set or totals row, go to the error log.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The result is whatever decimal.TryParse leaves: the parsed number, or 0 when parsing
        /// fails. A null obj parses the default's own text and so returns the default.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal value = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out value);
            return value;
        }
        /// <summary>
        /// Null, DBNull or unparsable values give 0, so the totals code never throws here.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal rs = 0;
            if (value != null) decimal.TryParse(value.ToString(), out rs);
            return rs;
        }
        static string SIP_TIEN;
        static string SIP_SL;
        static string SIP_TIEN_NT;

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // Works on a copy so the row filter and report preparation leave the grid's data
            // alone.
            DataSet dss = DataSourceReport.Copy();
            dss.Tables["tbMain"].DefaultView.RowFilter = "ftag = '1'";
            ReportManager rpManager = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dss, "tbmain");
            rpManager.Preview(dss);
            SysFunc.ResetFilter(ref dss, "tbmain");
        }
    }
}
