/*
 * Runs a report whose stored procedure, column layouts, titles and report file all come from the
 * command info row for the current menu. Run reads the options, loads that row and opens FrmLoc
 * modally. The filter form calls CallGridReport, which runs the procedure. The first result table
 * holds totals and the second holds detail rows, and these are shown in a browse grid with hooked
 * F5, F7 and CTRL_R events. State is shared through static fields: the last parameters (g_*), the
 * reused command, dsReport for printing and tbInfo for header values. The first-load call must
 * come before any refresh, because a refresh reuses cmd, oBrowse and tbInfo.
 */
using System;
using System.Data;

using System.Windows;
using LorlaNor;
using SmErrorLib;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using SmReport;
using FormBrowse = LorlaNor.SM.FormBrowse;
namespace FXBCKHBP
{
    class StartUp : StartupBase
    {


        public static FormBrowse.FormBrowse oBrowse;
        public static FormBrowse.FormBrowse oBrowse_ct;

        /// <summary>
        /// This holds the latest result sets plus tbInfo, and oBrowse_F7 previews it as a whole.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataTable tb_detail = new DataTable();
        public static string tableList = "dmcc";

        /// <summary>
        /// This is built only on first load; a refresh re-executes it with the parameters bound
        /// then.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static FrmLoc _frmLoc;
        public static DataRow commandInfo;

        public static DataTable tbInfo = new DataTable();


        /// <summary>
        /// This is -1 until the first run, and then 1 or 2. fieldShow uses it to pick the column
        /// layouts for the main and detail grids.
        /// </summary>
        public static int kindStyleReport = -1;

        /// <summary>
        /// These keep the last parameters so that F5 drill-down and CTRL_R refresh can rerun
        /// without the filter form.
        /// </summary>
        public static int g_nam = 0;
        public static int g_tuky = 0;
        public static int g_denky = 0;
        public static string g_strCondition = string.Empty;
        public static string g_loai_cc = string.Empty;
        public static string g_ma_bpcc = string.Empty;

        public static DateTime M_NGAY_KY1;
        private static SqlCommand cmd_detail = null;
        public static string M_IP_TIEN;
        public static string M_ma_nt0;
        /// <summary>
        /// If GetSysVar("M_NGAY_KY1") is not a DateTime, the cast throws and is logged; if there is
        /// no command info, no form opens.
        /// </summary>
        public override void Run()
        {
            Namespace = "FXBCKHBP";
            try
            {
                StartUp.M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                StartUp.M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                StartUp.M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo == null)
                {
                    return;
                }
                else
                {
                    StartUp._frmLoc = new FrmLoc();
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        
        /// <summary>
        /// Goi form hien thi bien ban viec
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, int nam, int tuky, int denky, string loai_cc, string ma_bpcc, string strCondition, bool kindReport)
        {
            // The arguments are stored before branching; on refresh they reach later calls only
            // through these fields, since cmd is not rebound.
            g_nam = nam; g_tuky = tuky; g_denky = denky; g_loai_cc = loai_cc; g_ma_bpcc = ma_bpcc; g_strCondition = strCondition;

            if (isFirstLoad)
            {
                // The procedure name comes from the store_proc column of the command info row.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @nam, @tuky, @denky, @loai_cc, @ma_bpcc, @condition";
                cmd.Parameters.Clear();

                // Periods are sent as text; for example, 3 becomes "3" in a VarChar(2).
                cmd.Parameters.Add("@nam", SqlDbType.VarChar, 4).Value = nam.ToString().Trim();
                cmd.Parameters.Add("@tuky", SqlDbType.VarChar, 2).Value = tuky.ToString().Trim();
                cmd.Parameters.Add("@denky", SqlDbType.VarChar, 2).Value = denky.ToString().Trim();
                cmd.Parameters.Add("@loai_cc", SqlDbType.VarChar).Value = loai_cc.ToString().Trim();
                cmd.Parameters.Add("@ma_bpcc", SqlDbType.VarChar).Value = ma_bpcc.ToString().Trim();
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

                dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                // The ftag_ma_bpcc and ftag_loai_cc sort keys are the same columns that
                // SetRowColorByTag tests for "1" below.
                dsReport.Tables[1].DefaultView.Sort = "ma_bpcc, ftag_ma_bpcc, loai_cc, ftag_loai_cc, ma_cc";
                //Clone Table SumTotal of Report
                DataTable dt_sum = dsReport.Tables[0].Copy();
                // The dataset table and its copy get the same name; the report reads the dataset
                // table and the grid reads the copy.
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dt_sum.TableName = "tbTongDorsarel";

                //Clone Table Data of Report
                DataTable dt_dt = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail"; dt_dt.TableName = "tbDetail";

                tbInfo = new DataTable();
                tbInfo.Columns.Add("Nam"); tbInfo.Columns.Add("TuKy"); tbInfo.Columns.Add("DenKy");
                // Periods are padded to two digits for the header (3 becomes "03", 11 stays "11");
                // the year is stored as given.
                tbInfo.Rows.Add(nam, (tuky > 9 ? tuky.ToString() : "0" + tuky.ToString()), (denky > 9 ? denky.ToString() : "0" + denky.ToString()));
                tbInfo.TableName = "tbInfo"; dsReport.Tables.Add(tbInfo);
                // A true kindReport gives 1 and false gives 2.
                kindStyleReport = (kindReport == true ? 1 : 2);
                oBrowse = new FormBrowse.FormBrowse(StartupBase.SysObj, dt_dt.DefaultView, fieldShow(kindStyleReport, 0));

                // Key handlers are attached only here, once per browse window created on first
                // load.
                oBrowse.Esc += new FormBrowse.FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F5 += new FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F7 += new FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // The title comes from bar when M_LAN is "V" and from bar2 otherwise.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo[(StartupBase.M_LAN.Equals("V") ? "bar" : "bar2")].ToString());

                oBrowse.SetRowColorByTag("ftag_ma_bpcc", "1");
                oBrowse.SetRowColorByTag("ftag_loai_cc", "1");
            }
            else
            {
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables[1].DefaultView.Sort = "ma_bpcc, ftag_ma_bpcc, loai_cc, ftag_loai_cc, ma_cc";
                //Clone Table SumTotal of Report
                DataTable dt_sum = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dt_sum.TableName = "tbTongDorsarel";
                //Clone Table Data of Report
                DataTable dt_dt = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail"; dt_dt.TableName = "tbDetail";
                // A copy is needed because tbInfo already belongs to the earlier dataset, and a
                // DataTable can be in only one DataSet.
                dsReport.Tables.Add(tbInfo.Copy());
                // The grid is rebound to the new detail copy and its summaries are rebuilt before
                // the totals below are added again.
                oBrowse.frmBrw.oBrowse.DataSource = dt_dt.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();

            }
            // Footer values come from the first row of the totals table and are formatted with
            // M_IP_TIEN. If that table is empty, Rows[0] throws.
            oBrowse.AddValueSummary(new string[] {"ngia1", "gt_kh_ky", "gt_da_kh1", "gt_cl1"},
                                                                    new string[] { DecimalTryParse(dsReport.Tables[0].Rows[0]["t_ngia"]).ToString(StartUp.M_IP_TIEN), 
                                                                                    DecimalTryParse(dsReport.Tables[0].Rows[0]["t_gt_kh_ky"]).ToString(StartUp.M_IP_TIEN),
                                                                                    DecimalTryParse(dsReport.Tables[0].Rows[0]["t_gt_da_kh"]).ToString(StartUp.M_IP_TIEN),
                                                                                    DecimalTryParse(dsReport.Tables[0].Rows[0]["t_gt_cl"]).ToString(StartUp.M_IP_TIEN)
                                                                                    });


            // The browse window is modal; closing FrmLoc after it returns ends the ShowDialog in
            // Run.
            if (isFirstLoad)
            {
                //Excute Report
                oBrowse.frmBrw.LanguageID = "FXBCKHBP_1";
                oBrowse.ShowDialog();
                     _frmLoc.Close();
            }
        }

        /// <summary>
        /// Drill-down for the active row: for example, with g_strCondition " 1=1 " and ma_cc
        /// "CC01", the condition becomes " 1=1  and rtrim(ma_cc) = 'CC01'".
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            string filter_ma_cc = string.Empty;
            string cp_ma = string.Empty;
            // The cast gives null when the active record is not a DataRecord, and the method then
            // returns because cp_ma stays empty.
            DataRecord view = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (view != null)
            {
                filter_ma_cc = " and rtrim(ma_cc) = '" + view.Cells["ma_cc"].Value.ToString().Trim().Replace("'", "''") + "'";
                cp_ma = view.Cells["stt"].Value.ToString();
            }
            if (String.IsNullOrEmpty(cp_ma))
                return;

            cmd_detail = new SqlCommand();
            cmd_detail.CommandText = "Exec FXBCKHBP_DETAIL @nam, @tuky, @denky, @condition";

            cmd_detail.Parameters.Add("@nam", SqlDbType.VarChar, 4).Value = g_nam.ToString().Trim();
            cmd_detail.Parameters.Add("@tuky", SqlDbType.VarChar, 2).Value = g_tuky.ToString().Trim();
            cmd_detail.Parameters.Add("@denky", SqlDbType.VarChar, 2).Value = g_denky.ToString().Trim();
            cmd_detail.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = g_strCondition + filter_ma_cc;

            // FXBCKHBP_DETAIL receives year, periods and condition but not loai_cc or ma_bpcc.
            tb_detail = StartupBase.SysObj.ExcuteReader(cmd_detail).Tables[0].Copy(); tb_detail.TableName = "tb_detail";
            //Show report 
            if (tb_detail.DefaultView.Count > 0)
            {
                StartUp.oBrowse_ct = new FormBrowse.FormBrowse(StartupBase.SysObj, tb_detail.DefaultView, fieldShow(StartUp.kindStyleReport, 1));
                oBrowse_ct.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse_ct.frmBrw.Title = (StartupBase.M_LAN.Equals("V") ? "CCDC: " : "Reference tool: ") + view.Cells["ma_cc"].Value.ToString().Trim();
                //Excute Report
                oBrowse_ct.frmBrw.LanguageID = "FXBCKHBP_2";
                oBrowse_ct.ShowDialog();
            }
        }

        /// <summary>
        /// Returns 0 for null or text that decimal.TryParse, using the current culture, cannot
        /// read.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal ret = 0;
            if (value!=null)
                decimal.TryParse(value.ToString(), out ret);
            return ret;
        }
        /// <summary>
        ///  Thoat khoi form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cat frombrowser hien tai, Print bao cao
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file is named by the rep_file column, and the preview gets all of
            // dsReport: tbTongDorsarel, tbDetail and tbInfo.
            ReportManager reportManager = new ReportManager(StartupBase.SysObj, commandInfo["rep_file"].ToString());
            reportManager.SetActiveReport();
            reportManager.Preview(StartUp.dsReport);
            // After the preview, the filter on tbDetail is reset.
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;
            // The report kind is read again from the hidden filter form, and the stored g_* values
            // are rerun through the refresh path.
            if (!bool.Parse(StartUp._frmLoc.cbMau_bc.Value.ToString())) kindReport = false;
            CallGridReport(false, g_nam, g_tuky, g_denky, g_loai_cc, g_ma_bpcc, g_strCondition, kindReport);
        }

        /// <summary>
        /// Column layout strings come from commandInfo: Vbrowse* when M_LAN is "V", otherwise
        /// Ebrowse*. Kind 1 splits on '|', so "A|B" gives "A" for the main grid (isDetail 0) and
        /// "B" for detail. Kind 2 returns the whole value whatever isDetail is, and any other kind
        /// gives an empty string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string ret = string.Empty;
            string[] str_s = new string[2] {"", ""};
            switch (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case ("V"):
                    switch (kindReport)
                    {
                        case 1:
                            // With kind 1, the detail grid needs a '|' in the value; otherwise
                            // str_s[1] is out of range.
                            str_s = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                                ret = str_s[0];
                            else
                                ret = str_s[1];
                            break;
                        case 2:
                            ret = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            str_s = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                                ret = str_s[0];
                            else
                                ret = str_s[1];
                           
                            break;
                        case 2:
                            ret = commandInfo["Ebrowse2"].ToString();

                            break;
                    }
                    break;
            }
            return ret;
        }

    }
}
