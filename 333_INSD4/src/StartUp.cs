/*
 * Drives the report from start to finish. Run reads system options and the command row for the
 * menu id, then shows FrmINSD4 as a modal dialog. The form's OK handler calls CallGridINSD4. That
 * method runs the command's stored procedure, keeps the header and detail tables in dsReport and
 * shows the rows in a FormBrowse grid with totals. The grid's key events refresh the data (Ctrl+R)
 * or preview the printed report (F7). All of them share the static fields commandInfo, dsReport,
 * dtInfo, kindStyleReport and the one SqlCommand. When the dialogs end, Run terminates the
 * process.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using SmErrorLib;
using SmReport;

namespace INSD4
{
    class StartUp : StartupBase 
    {
        #region Run
        public static FormBrowse oBrowse;
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Holds -1 until the first grid load stores the chosen template. Refresh and preview reuse
        /// the stored value.
        /// </summary>
        public static int kindStyleReport = -1;

        public static FrmINSD4 _frmINSD4;
        public static DataRow commandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static DataTable dtInfo;
        /// <summary>
        /// View name given to the filter form's grid search.
        /// </summary>
        public static string tableList = "v_dmvt";

        public override void Run()
        {
            StartUp.Namespace = "INSD4";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // The command row supplies the stored procedure, the titles, the report file and
                // the column lists. When no row matches the menu id, no form is shown.
                commandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                if (commandInfo != null)
                {
                    _frmINSD4 = new FrmINSD4();
                    _frmINSD4.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    ((Form)_frmINSD4).ShowDialog();
                }
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }

            // Reached after the dialog closes or after an error, so the process always ends here
            // with exit code 0.
            System.Environment.Exit(0);
        }

        #endregion

        #region Call Grid

        /// <summary>
        /// One command is shared by every call. The first load sets its text and parameters, and a
        /// refresh executes it again as it stands.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static void CallGridINSD4(bool isFirstLoad, object EndDate, string strCondition, int kindReport)
        {
            if (isFirstLoad)
            {
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @EndDate, @Condition";
                // The date goes to the procedure as yyyyMMdd text in a varchar parameter, or as an
                // empty string when the value's text is empty.
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", ((DateTime)EndDate));
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                // Only the first result table is used. It is copied and renamed tbDetail, the name
                // that the preview and filter helpers look up.
                DataTable dtDetail = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                dtDetail.TableName = "tbDetail";

                dsReport.Tables.Clear();
                // dtInfo is copied so that the form's table stays separate from the one in
                // dsReport. dsReport then holds exactly two tables: tbInfo and tbDetail.
                dsReport.Tables.Add(dtInfo.Copy());
                dsReport.Tables.Add(dtDetail);
                
                kindStyleReport = kindReport;
                oBrowse = new FormBrowse(StartupBase.SysObj, dtDetail.DefaultView, fieldShow(kindStyleReport));
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.frmBrw.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
            }
            else
            {
                // This path executes the command built on the first load. The EndDate and
                // strCondition arguments are not read here.
                DataTable dtDetail = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                dtDetail.TableName = "tbDetail";
                oBrowse.frmBrw.oBrowse.DataSource = dtDetail.DefaultView;

                dsReport.Tables.Clear();
                dsReport.Tables.Add(dtInfo.Copy());
                dsReport.Tables.Add(dtDetail);

                // The existing summaries are cleared so that the summaries added below replace
                // them instead of being added a second time.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }

            oBrowse.AddValueSummary(new string[] { "so_ct" },
                                     new string[] { StartupBase.M_LAN.Equals("V") ? "Tổng cộng:" : "Total:" });

            // The format pattern comes from a system option. If M_IP_SL held "N2", the quantity
            // totals would be formatted with "{0:N2}".
            oBrowse.AddTotalSummary(new string[] { "ton_kho13", "so_luong" },
                                     "{0:" + StartupBase.SysObj.GetOption("M_IP_SL").ToString() + "}",
                                     SummaryCalculator.Sum);

            oBrowse.AddTotalSummary(new string[] { "so_du13", "tien", "tien_cp" },
                                     "{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() + "}",
                                     SummaryCalculator.Sum);

            oBrowse.AddTotalSummary(new string[] { "so_du_nt13", "tien_nt", "tien_cp_nt" },
                                     "{0:" + StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}",
                                     SummaryCalculator.Sum);

            if (isFirstLoad)
            {
                ((Form)oBrowse.frmBrw).LanguageID = "INSD4_1";
                // ShowDialog blocks until the grid closes. Only then is the filter form closed,
                // which ends its ShowDialog in Run.
                oBrowse.ShowDialog();
                _frmINSD4.Close();
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Passes the hidden form's current date and filter, although the refresh path executes
            // the stored command.
            CallGridINSD4(false, _frmINSD4.txtNgay.Value, _frmINSD4.GetFilter(), kindStyleReport);
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {

        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            var rm = new ReportManager(StartupBase.SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            // The grid's filter is applied to tbDetail before the preview, and ResetFilter runs
            // afterwards so that later refreshes and previews start from the whole table.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            rm.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        #endregion

        /// <summary>
        /// Picks the column list for the grid from the command row. The language selects the V or E
        /// columns and kindReport selects list 1 or 2. Any kindReport other than 0 or 1 returns an
        /// empty string.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string fieldShow = string.Empty;
            string lan = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
            if (lan.Equals("V"))
            {
                switch (kindReport)
                {
                    case 0:
                        fieldShow = commandInfo["Vbrowse1"].ToString();
                        break;
                    case 1:
                        fieldShow = commandInfo["Vbrowse2"].ToString();
                        break;
                }
            }
            else
            {
                switch (kindReport)
                {
                    case 0:
                        fieldShow = commandInfo["Ebrowse1"].ToString();
                        break;
                    case 1:
                        fieldShow = commandInfo["Ebrowse2"].ToString();
                        break;
                }
            }
            return fieldShow;
        }
    }
}
