/*
 * Runs the report. It reads options, looks up the command row for the menu id and, if found, shows
 * the filter form modally. CallGridINSD4 executes the command's stored procedure with dau_cuoi,
 * period, year and condition. It then stores header and detail tables in the shared dsReport and
 * shows or refreshes a browse grid. Grid keys rerun the query (Ctrl+R), reopen the filter (Ctrl+L)
 * or preview the report (F7). All state lives in static fields shared with FrmINSD4.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using System.Data.OleDb;
using LorlaNor;

namespace INSD41
{
    class StartUp : StartupBase
    {
        #region Variables

        /// <summary>
        /// Created once on first load; refreshes reuse it and only swap its data source.
        /// </summary>
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static FrmINSD4 _frmINSD4 ;
        public static DataSet dsReport = new DataSet();
        public static DataRow commandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        /// <summary>
        /// Stays -1 until the first load stores the chosen template, which Ctrl+R and F7 reuse.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string tableList = "v_dmvt";
        public static DataTable dtInfo;
        /// <summary>
        /// Shared command for the first load; the refresh branch replaces it.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        #endregion
        #region Main
        /// <summary>
        /// Environment.Exit ends the process here whether the form ran, was skipped or threw, so
        /// code after app.Run in App is not reached.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "INSD41";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // With no command row for the menu id, no form is shown and the process exits.
                commandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                if (commandInfo != null)
                {
                    _frmINSD4 = new FrmINSD4();
                    _frmINSD4.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    _frmINSD4.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            Environment.Exit(0);
        }
        #endregion
        #region Static methodes

        public static void CallGridINSD4(bool isFirstLoad, object dau_cuoi, string strCondition, int kindReport, int ky, int nam)
        {
            if (isFirstLoad)
            {
                // The procedure name comes from the command row; parameters follow the order
                // dau_cuoi, ky, nam, Condition.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @dau_cuoi,@ky,@nam, @Condition";
                cmd.Parameters.Add("@dau_cuoi", SqlDbType.Int).Value = dau_cuoi;
                cmd.Parameters.Add("@ky", SqlDbType.Int).Value = ky;
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;

                // The first result table is copied and renamed tbDetail, the name that F7 filters
                // and the report reads.
                var dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                dt.TableName = "tbDetail";
                dsReport.Tables.Clear();
                // dtInfo must already exist; FrmINSD4 creates it on OK before calling here.
                dsReport.Tables.Add(dtInfo.Copy());
                dsReport.Tables.Add(dt);
                kindStyleReport = kindReport;
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dt.DefaultView, fieldShow(kindStyleReport));
                oBrowse.Esc += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // Ctrl+L reuses the Ctrl+R delegate type.
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.Title = StartupBase.M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
            }
            else
            {
                // A fresh command starts with an empty parameter list for the refresh.
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @dau_cuoi,@ky,@nam, @Condition";
                cmd.Parameters.Add("@dau_cuoi", SqlDbType.Int).Value = dau_cuoi;
                cmd.Parameters.Add("@ky", SqlDbType.Int).Value = ky;
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                var dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
                dt.TableName = "tbDetail";
                oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                dsReport.Tables.Clear();
                dsReport.Tables.Add(dtInfo.Copy());
                dsReport.Tables.Add(dt);
                // Summaries are cleared and rebuilt for the new rows, then the active record is
                // reset.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            // Only on first load does the browse show modally; once it closes, the filter form
            // closes and Run proceeds to exit.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "INSD4_1";
                oBrowse.ShowDialog();
                _frmINSD4.Close();
            }
        }
        
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Rereads dau_cuoi, filter, period and year from the hidden form but keeps the
            // template chosen at first load.
            CallGridINSD4(false, _frmINSD4.txtdau_cuoi.Value, _frmINSD4.GetFilter(), kindStyleReport, (int)_frmINSD4.txtMonth.Value, (int)_frmINSD4.TxtYear.Value);
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks later OKs as refreshes, then shows the filter form again.
            _frmINSD4.isFirstLoad = false;
            LorlaNor.SysFunc.GetControl(_frmINSD4);
            _frmINSD4.Visibility = Visibility.Visible;
            // Focus is queued at Background priority so it runs after the form becomes visible.
            _frmINSD4.Dispatcher.BeginInvoke(new Action(() => { _frmINSD4.txtdau_cuoi.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse window is visible, closing the filter only hides it; once the
            // browse is gone, the close goes ahead.
            _frmINSD4.Closing += new System.ComponentModel.CancelEventHandler(delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (!oBrowse.frmBrw.IsVisible) return;
                ee.Cancel = true;
                LorlaNor.SysFunc.SetControl(_frmINSD4);
                _frmINSD4.Visibility = Visibility.Hidden;
            });
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            try
            {
                // DSCopyWithFilter applies the grid's current filter to tbDetail, so the preview
                // matches the visible rows; ResetFilter then restores the full data for later
                // previews.
                var rpt = new SmReport.ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
                LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
                rpt.Preview(dsReport);
                LorlaNor.SysFunc.ResetFilter(ref dsReport, "tbDetail");

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }
        /// <summary>
        /// M_LAN is upper-cased, so "V" selects the V columns and any other value selects the E
        /// columns. Template 1 under "E" gives Ebrowse2, and a template other than 0 or 1 returns
        /// an empty string.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            var str = string.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            str = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            str = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            str = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            str = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return str;
        }
        #endregion
    }
}
