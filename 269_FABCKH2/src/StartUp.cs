/*
 * Runs one report screen using shared static state. Run loads the command row for Menu_Id, or for
 * its menu_copy target, and shows FrmLoc modally. FrmLoc's OK calls CallGridVouchers, which
 * executes the stored procedure named in that row, stores the result as tbDetail in
 * DataSourceReport and, on first load, shows the browse grid modally. Inside the grid, F7 previews
 * the printed report, CTRL_R refreshes with the current filter, and CTRL_L reopens FrmLoc. Later
 * OKs refresh the same grid. All handlers read CommandInfo, _frmSearch and oBrowse, so Run must
 * have set them first.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using SmErrorLib;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Diagnostics;
using System.Collections.Generic;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
namespace FABCKH2
{
    internal class StartUp : StartupBase
    {
        public static DataSet DataSourceReport = new DataSet();
        public static DateTime M_ngay_ct0; 
        public static string M_ma_nt0;
        private static FrmLoc _frmSearch;
        private static bool browseClosed;
        /// <summary>
        /// Holds -1 until the first CallGridVouchers sets it to 1 or 2. It is not changed on
        /// refresh, so F7 keeps the layout chosen on first load.
        /// </summary>
        private static int KindStyleReport = -1;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DateTime M_NGAY_KY1;

        private static DataRow CommandInfo;
        private static DataRow CommandInfo0;
        private static SqlCommand cmd;
        private static string _getreport;
        public override void Run()
        {
            Namespace = "FABCKH2";
            
            try
            {
                // CommandInfo0 keeps the row for Menu_Id. CommandInfo is replaced below when that
                // row names a menu_copy.
                CommandInfo = CommandInfo0 = SysFunc.GetCommandInfo(SysObj, Menu_Id);


                string menu_copy = CommandInfo["menu_copy"].ToString().Trim();


                if (menu_copy != "")
                {
                    CommandInfo = SysFunc.GetCommandInfo(SysObj, menu_copy);
                }

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = System.Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
                // This check covers the row returned for menu_copy. A null row for Menu_Id itself
                // would already have thrown above and been logged.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(80, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // A standalone run shuts the application down. Hosted in ZalnoVel, it only
                    // returns, so the host keeps running.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                else
                {
                    M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                }

                _frmSearch = new FrmLoc();
                // While false, the Closing handler added by CTRL_L hides FrmLoc instead of letting
                // it close.
                browseClosed = false;

              

                // The title comes from column bar when M_LAN is V and from bar2 otherwise, passed
                // through Cat_Dau.
                _frmSearch.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

               

                // Blocks for the whole session, because OK runs CallGridVouchers, and on first
                // load that shows the browse modally inside this call.
                _frmSearch.ShowDialog();
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }
        public static void CallGridVouchers(bool isFirstLoad, object nam, object ky1,string ma_bpts,string thoi_kh,string filter,bool KindReport)
        {
            try
            {
              
                 // Kept so that CTRL_R reuses the checkbox choice from the last OK rather than
                 // reading the checkboxes again.
                 _getreport = thoi_kh;
                cmd = new SqlCommand();

                // Only the procedure name is concatenated. The five values go in as parameters in
                // this order, and nam and ky1 as text such as "2024" and "3" are typed as Int.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString() + " @nam , @ky1  , @ma_bpts , @Thoi_kh_ck, @advance";

                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = ky1;
                cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                cmd.Parameters.Add("@Thoi_kh_ck", SqlDbType.VarChar).Value = _getreport;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;
              
                if (isFirstLoad)
                {
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    DataTable dt_ = ds.Tables[0];
                    // A DataTable can belong to only one DataSet, so it is detached from ds before
                    // it is added to DataSourceReport.
                    ds.Tables.Remove(dt_);
                    dt_.TableName = "tbDetail";

                    DataSourceReport.Tables.Add(dt_);

                    // KindReport true gives 1 and false gives 2; GetTableShow uses this number to
                    // pick the column layout, and F7 passes it to the report.
                    KindStyleReport = KindReport ? 1 : 2;

                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dt_.DefaultView, GetTableShow(KindStyleReport)); 
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    oBrowse.SetRowColorByTag("ftag","0");
                }
                else
                {
                    // Refresh path: the old tbDetail is replaced, the grid is rebound to the new
                    // view, and its summaries are cleared and rebuilt.
                    if (DataSourceReport.Tables["tbDetail"] != null)
                        DataSourceReport.Tables.Remove("tbDetail");

                    DataSet ds = SysObj.ExcuteReader(cmd);
                    DataTable dt_ = ds.Tables[0];
                    ds.Tables.Remove(dt_);
                    dt_.TableName = "tbDetail";

                    oBrowse.frmBrw.oBrowse.DataSource = dt_.DefaultView;

                    DataSourceReport.Tables.Add(dt_);

                    ((SummaryDefinitionCollection)oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions).Clear();

                    oBrowse.UpdateSumaryFields();

                    oBrowse.SetActiveRecord();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FABCKH2_1";
                    // Blocks until the user closes the grid. Setting browseClosed afterwards lets
                    // the Close call below really close FrmLoc despite any Closing handler added
                    // by CTRL_L.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }

            }
            catch (System.Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, the next OK refreshes the open grid. The focus call is
            // queued at Background priority so it runs after the form becomes visible.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke(new Action(() => _frmSearch.txtnam.Focus()), System.Windows.Threading.DispatcherPriority.Background);
            // Each CTRL_L press attaches one more handler. All of them run the same check.
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                KindReport = false;
            // Year, period, ma_bpts, template and filter are read again from the form, but the
            // depreciation selection comes from _getreport.
            CallGridVouchers(false, _frmSearch.txtnam.Text, _frmSearch.txtky1.Text, _frmSearch.txtBpTS.Text.Trim(),_getreport, _frmSearch.GetFilter(), KindReport);

        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager Report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

            // DSCopyWithFilter runs on tbDetail before Preview, and ResetFilter runs on it after,
            // using the grid's current state.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");

            DataSourceReport.Tables["tbInfo"].Rows.Clear();
            // tbInfo was created by OK. The period is padded to two digits, so "3" becomes "03"
            // and "12" stays "12".
            DataSourceReport.Tables["tbInfo"].Rows.Add(new object[] { _frmSearch.txtnam.Text,_frmSearch.txtky1.Text.Trim().Length==1 ? "0"+_frmSearch.txtky1.Text : _frmSearch.txtky1.Text});


            Report.Preview(DataSourceReport);

            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
        /// <summary>
        /// Picks Vbrowse1/Vbrowse2 when the M_LAN option is V, and Ebrowse1/Ebrowse2 otherwise,
        /// according to the kind, then keeps the text before the first '|'; "a|b" gives "a". A kind
        /// other than 1 or 2 returns an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string tableShow = string.Empty;
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
           
            switch (M_LAN)
            {
                case "V":
                        if (KindReport == 1)
                    {

                        tableShow = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                    }
                    else if (KindReport == 2)
                    {
                        tableShow = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                    }
                        break;
                default:
                       if (KindReport == 1)
                    {
                        tableShow = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                    }
                    else if (KindReport == 2)
                    {
                        tableShow = CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                    }
                        break;
            }

            return tableShow;

        }

        /// <summary>
        /// Same choice as GetTableShow, but takes the text after the first '|' and reads the
        /// language from StartupBase.M_LAN. A value with no '|' throws IndexOutOfRangeException.
        /// </summary>
        public static string GetTableDetailShow(int KindReport)
        {
            string tableShow = string.Empty;
            string M_LAN = StartupBase.M_LAN.ToUpper();

            switch (M_LAN)
            {
                case "V":
                    if (KindReport == 1)
                    {

                        tableShow = CommandInfo["Vbrowse1"].ToString().Split('|')[1];
                    }
                    else if (KindReport == 2)
                    {
                        tableShow = CommandInfo["Vbrowse2"].ToString().Split('|')[1];
                    }
                    break;
                default:
                    if (KindReport == 1)
                    {
                        tableShow = CommandInfo["Ebrowse1"].ToString().Split('|')[1];
                    }
                    else if (KindReport == 2)
                    {
                        tableShow = CommandInfo["Ebrowse2"].ToString().Split('|')[1];
                    }
                    break;
            }
            return tableShow;

        }
    }
}
