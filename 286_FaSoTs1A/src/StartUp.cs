/*
 * Run loads the command row for Menu_Id and shows FrmLoc modally. That form's OK calls
 * CallGridVouchers, which on the first call runs the stored procedure, stores the result as
 * tbDetail in DataSourceReport and shows a browse window; later calls rerun the same command and
 * rebind the grid. Static fields carry the state shared across these calls: CommandInfo, the
 * reused SqlCommand, both forms and the layout kind. In the browse, CTRL_R refreshes, CTRL_L
 * reopens the filter form and F7 previews the report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using LorlaNor;
using SmReport;
using SmErrorLib;
using JalroTra;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;

namespace FaSoTs1A
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Shared with FrmLoc, which puts tbInfo in it; this class adds tbDetail, and F7 previews
        /// the whole set.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();

        public static DateTime M_ngay_ct0;
        public static String M_ma_nt0;

        private static FrmLoc _frmSearch;//Form Parameter 
        /// <summary>
        /// Stays false until the browse window closes; while it is false, the Closing handler added
        /// by CTRL_L hides FrmLoc instead of closing it.
        /// </summary>
        private static bool browseClosed;

        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;//Form Browse

        /// <summary>
        /// Holds -1 until the first query, then 1 or 2. A refresh does not change it, so F7 uses
        /// the layout chosen at first load.
        /// </summary>
        private static Int32 KindStyleReport = -1;  //Report Mau 

        public static DateTime M_NGAY_KY1;
        //Biến FaSoTs1A
        private static DataRow CommandInfo;

        /// <summary>
        /// Created on the first load and reused by every refresh, so a refresh needs a first load
        /// to have run.
        /// </summary>
        private static SqlCommand cmd;

        public override void Run()
        {
            Namespace = "FaSoTs1A";
            try
            {
                //Load information  
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(920, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The application shuts down unless the process is named ZalnoVel, in which
                    // case Run only returns.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) App.Current.Shutdown();
                    return;
                }
                //Parameter
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                browseClosed = false;
                // The title comes from column bar when the language is V and from bar2 otherwise.
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                // ShowDialog blocks; the rest of the flow runs from FrmLoc's OK handler and the
                // browse events.
                _frmSearch.ShowDialog();
                
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CallGridVouchers(bool isFirstLoad, object nam,  object ky,object ngay_giam_ts, object ma_bpts, string filter, bool KindReport)
        {
            try
            {
                //Apply filter  
                DataTable dt;
                if (isFirstLoad)
                {
                    //Apply filter 
                    cmd = new SqlCommand();
                    // Only the part of store_proc before the first '|' names the procedure, so
                    // "p1|p2" runs p1; the five values are passed as typed parameters.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split(new[] { '|' })[0] +
                    " @Nam , @Ky , @Ngay_giam_ts , @Ma_bpts , @Advance";
                    cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = ky;
                    // A null date is sent as DBNull, so the procedure receives SQL NULL.
                    cmd.Parameters.Add("@Ngay_giam_ts", SqlDbType.SmallDateTime).Value = ngay_giam_ts == null ? DBNull.Value : ngay_giam_ts;
                    cmd.Parameters.Add("@Ma_bpts", SqlDbType.VarChar,50).Value = ma_bpts;
                    cmd.Parameters.Add("@Advance", SqlDbType.NVarChar, 4000).Value = filter;
                    

                    // The table is copied because a DataTable that already belongs to the reader's
                    // DataSet cannot be added to another DataSet.
                    dt = (SysObj.ExcuteReader(cmd)).Tables[0].Copy();
                    dt.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dt);
                    KindStyleReport = (KindReport ? 1 : 2);
                    // The browse shows the table's default view, using the column layout that
                    // GetTableShow picks for kind 1 or 2.
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dt.DefaultView, GetTableShow(KindStyleReport));

                    oBrowse.F7 += oBrowse_F7;//In 
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;//Loc
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[(M_LAN.Equals("V") ? "bar" : "bar2")].ToString());
                }
                else
                {
                    // The old tbDetail is removed first because table names within a DataSet must
                    // be unique.
                    if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");
                    cmd.Parameters["@Nam"].Value = nam;
                    cmd.Parameters["@Ky"].Value = ky;
                    cmd.Parameters["@Ngay_giam_ts"].Value = ngay_giam_ts == null ? DBNull.Value : ngay_giam_ts;
                    cmd.Parameters["@Ma_bpts"].Value = ma_bpts;
                    cmd.Parameters["@Advance"].Value = filter;

                    dt = (SysObj.ExcuteReader(cmd)).Tables[0].Copy();
                    dt.TableName = "tbDetail";
                    // The new view replaces the grid source, and the old summary definitions are
                    // cleared before UpdateSumaryFields and SetActiveRecord run on it.
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                    DataSourceReport.Tables.Add(dt);
                    //Reset Summary

                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                // Blocks until the user closes the browse. browseClosed is set before Close so the
                // Closing handler lets FrmLoc really close, which lets ShowDialog in Run return.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FaSoTs1A_1";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reads the filter form's current values, so a refresh uses whatever the hidden form
            // last held; only GetFilter's string is used, and its out values are dropped.
            bool KindReport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                        KindReport = false;
            string _loai_ts;
            string _ten_loai;
            string _ten_loai2;

            CallGridVouchers(false, _frmSearch.txtnam.Text, 12, _frmSearch.TxtNgay_giam_ts.Value,
                    _frmSearch.txtMa_bp_ts.Text, _frmSearch.GetFilter(out _loai_ts, out _ten_loai,out _ten_loai2), KindReport);
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, the next OK refreshes the open grid instead of building a
            // second browse.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = System.Windows.Visibility.Visible;
            _frmSearch.txtnam.Focus();
            // While the browse is open, closing FrmLoc is cancelled and the form is hidden
            // instead.
            _frmSearch.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _frmSearch.Visibility = System.Windows.Visibility.Hidden; };
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from rep_file and the layout from KindStyleReport.
            ReportManager f = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // Preview runs between DSCopyWithFilter, which uses the browse grid, and ResetFilter,
            // both working on tbDetail.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            f.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Language option V uses Vbrowse1 or Vbrowse2 and any other value uses Ebrowse1 or
        /// Ebrowse2, keeping the text before the first '|'. A kind other than 1 or 2 returns an
        /// empty string.
        /// </summary>
        public static String GetTableShow(int KindReport)
        {
            String _GetTableShow = String.Empty;

            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    if (KindReport == 1) _GetTableShow = CommandInfo["Vbrowse1"].ToString().Split(new[] { '|' })[0];
                    else if (KindReport == 2) _GetTableShow = CommandInfo["Vbrowse2"].ToString().Split(new[] { '|' })[0];
                    break;
                default:
                    if (KindReport == 1) _GetTableShow = CommandInfo["Ebrowse1"].ToString().Split(new[] { '|' })[0];
                    else if (KindReport == 2) _GetTableShow = CommandInfo["Ebrowse2"].ToString().Split(new[] { '|' })[0];
                    break;
            }

            return _GetTableShow;
        }
    }
}
