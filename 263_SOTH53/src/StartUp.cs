/*
 * Drives the report: Run looks up the command row for the menu id, reads the M_MA_NT0 option and
 * the M_NGAY_KY1 system variable, and shows the search form modally. The search form calls
 * CallGridVouchers, which runs the command's stored procedure and either opens a browse grid on
 * the first load or refreshes the open one. Static fields carry the search form, browse, data set
 * and last filter between these calls and the browse key handlers: CTRL+L reopens the search form,
 * CTRL+R reloads and F7 previews the report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Resources;
using Infragistics.Windows.DataPresenter;
using System.Diagnostics;

using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using LorlaNor.SM.SMFormBrowse;

namespace SOTH5_3
{
    class StartUp : JalroTra.StartupBase
    {
        static public FrmLoc _frmSearch;
        /// <summary>
        /// False while the browse is open; the Closing handler added by oBrowse_CTRL_L cancels the
        /// search form's close only while this stays false.
        /// </summary>
        private static bool browseClosed;
        static public FormBrowse oBrowse;
        static public DataSet DataSourceReport = new DataSet();
        static public string ngay_ct00 = string.Empty;

        static public int ky_bc = 1;
        /// <summary>
        /// The last filter passed to CallGridVouchers, reused unchanged by CTRL+R.
        /// </summary>
        static public string Condition = string.Empty;
        static public DataRow CommandInfo;
        static public string M_ma_nt0;
        static public DateTime M_ngay_ct0;
        private static SqlCommand cmd;

        override public void Run()
        {
            Namespace = "SOTH5_3";
            try
            {
                // This row supplies every command column used later: bar, bar2, VBrowse1/2,
                // EBrowse1/2, store_proc and rep_file.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(1235, SysObj, "Chưa khai báo command hoặc command ngầm định sai!");
                    // Shuts down only when running standalone. Inside ZalnoVel the host process
                    // keeps running.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Cast to DateTime; FrmLoc.CheckValid compares the chosen start date against a
                // date derived from this.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                browseClosed = false;
                // The title uses bar when M_LAN is V and bar2 otherwise, passed through
                // SysFunc.Cat_Dau.
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CallGridVouchers(bool isFirstLoad, object ngayct00, string kieubc, string kybc, string AdvFilter,int KindReport)
        {
            try
            {
                // A non-numeric count throws here and is only logged by the catch below.
                ky_bc = int.Parse(kybc);
                string subsys = "";
                // Picks the browse layout key by language and report kind: kind 0 uses the Browse1
                // column, any other kind the Browse2 one, keeping the text before the first |, so
                // A|B gives A.
                if (M_LAN.Equals("V"))
                {
                    if (KindReport == 0)
                        subsys = CommandInfo["VBrowse1"].ToString().Trim().Split('|')[0];
                    else
                        subsys = CommandInfo["VBrowse2"].ToString().Trim().Split('|')[0];
                }
                else
                {
                    if (KindReport == 0)
                        subsys = CommandInfo["EBrowse1"].ToString().Trim().Split('|')[0];
                    else
                        subsys = CommandInfo["EBrowse2"].ToString().Trim().Split('|')[0];
                }

                if (isFirstLoad)
                {
                    // Converted to yyyyMMdd text, or to an empty string when the value's text is
                    // empty.
                    ngay_ct00 = string.IsNullOrEmpty(ngayct00.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngayct00);
                    Condition = AdvFilter;

                    cmd = new SqlCommand();
                    // The procedure name is the store_proc text before the first |; its four
                    // arguments are bound as parameters rather than joined into the text.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Kieu_bc,@Ky_bc,@Ngay_ct00,@advance";
                    cmd.Parameters.Add("@Kieu_bc", System.Data.SqlDbType.Char).Value = kieubc;
                    cmd.Parameters.Add("@Ky_bc", System.Data.SqlDbType.Int).Value = kybc;
                    cmd.Parameters.Add("@Ngay_ct00", System.Data.SqlDbType.VarChar).Value = ngay_ct00;
                    cmd.Parameters.Add("@advance", System.Data.SqlDbType.NVarChar).Value = AdvFilter;
                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    // Renamed so the lookups by TableCT below find the first result table.
                    DataSourceReport.Tables[0].TableName = "TableCT";

                    // The key handlers are wired only here; later refreshes reuse this same
                    // oBrowse and its handlers.
                    oBrowse = new FormBrowse(SysObj, DataSourceReport.Tables["TableCT"].DefaultView, subsys);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                 
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(!M_LAN.Equals("V") ? CommandInfo["bar2"].ToString() + ", account " + _frmSearch.txtTk.Text.Trim() + ", customer code:" + _frmSearch.txtMa_kh.Text.Trim()
                        : CommandInfo["bar"].ToString() + ", tk " + _frmSearch.txtTk.Text.Trim() + ", mã khách: " + _frmSearch.txtMa_kh.Text.Trim());
                    oBrowse.frmBrw.LanguageID = "SOTH5_3_1";
                    oBrowse.ShowDialog();

                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    // Set once oBrowse.ShowDialog has returned and before Close, so the Closing
                    // handler added by CTRL+L lets the hidden search form actually close.
                    browseClosed = true;
                    _frmSearch.Close();
                }
                else
                {
                    // A null date keeps the previous ngay_ct00 instead of clearing it.
                    if (ngayct00 != null)
                        ngay_ct00 = string.IsNullOrEmpty(ngayct00.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngayct00);
                    Condition = AdvFilter;

                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Kieu_bc,@Ky_bc,@Ngay_ct00,@advance";
                    cmd.Parameters.Add("@Kieu_bc", System.Data.SqlDbType.Char).Value = kieubc;
                    cmd.Parameters.Add("@Ky_bc", System.Data.SqlDbType.Int).Value = kybc;
                    cmd.Parameters.Add("@Ngay_ct00", System.Data.SqlDbType.VarChar).Value = ngay_ct00;
                    cmd.Parameters.Add("@advance", System.Data.SqlDbType.NVarChar).Value = AdvFilter;
                    DataSourceReport = SysObj.ExcuteReader(cmd);
                    DataSourceReport.Tables[0].TableName = "TableCT";

                    // Old layouts are dropped and one is rebuilt from subsys and the new table
                    // before the grid is rebound to it.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    
                    FieldLayout oLayMaster = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, subsys, DataSourceReport.Tables["TableCT"]);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(oLayMaster);
                    oBrowse.frmBrw.oBrowse.DataSource = (IEnumerable)DataSourceReport.Tables["TableCT"].DefaultView;
                   
                   
                    // Summaries are cleared here and recomputed by UpdateSumaryFields for the new
                    // rows.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(!M_LAN.Equals("V") ? CommandInfo["bar2"].ToString() + ", account " + _frmSearch.txtTk.Text.Trim() + ", customer code:" + _frmSearch.txtMa_kh.Text.Trim()
                        : CommandInfo["bar"].ToString() + ", tk " + _frmSearch.txtTk.Text.Trim() + ", mã khách: " + _frmSearch.txtMa_kh.Text.Trim());
                  
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Makes the next OK refresh this browse instead of opening a new one.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Focus is set at Background priority so it runs after the form has been made visible.
            _frmSearch.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmSearch.txtTk.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse is open, closing the search form is cancelled and the form is only
            // hidden.
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Re-runs the query with the search form's current date, kind, count and report kind,
            // but with the stored Condition rather than a rebuilt one.
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.txtKieuBc.Value.ToString(), _frmSearch.txtSokyBc.Text.Trim(), Condition, Convert.ToInt16(_frmSearch.cbMauBaoCao2.Value));
        }
        
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // Previews the rep_file report over the data set from the latest query.
            ReportManager ReportManager1 = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            ReportManager1.Preview(DataSourceReport);
        }
    }
}
