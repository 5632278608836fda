/*
 * Runs a year-and-period report driven by the menu's command row. Run loads that row and shows the
 * FrmLoc filter dialog modally. The dialog's OK button calls CallGridVouchers. That method runs
 * the stored procedure named in the row and puts the first result table into DataSourceReport as
 * tbDetail, next to a one-row tbInfo. On the first load it builds and shows the FormBrowse grid.
 * Grid keys then drive everything else: F7 previews the report, CTRL_R requeries with the dialog's
 * current values, and CTRL_L brings the hidden dialog back. All state is static and shared, so Run
 * must set CommandInfo before any query, and a later load reuses the oBrowse built by the first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmReport;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using SmErrorLib;

namespace Fabktscbp
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Các biến dùng chung
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Set in Run from the same system variable as M_NGAY_KY1, but by a direct cast instead of
        /// Convert.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static DateTime M_NGAY_KY1;
        /// <summary>
        /// The menu's command row. Its store_proc, Vbrowse1/Ebrowse1, bar/bar2 and rep_file columns
        /// choose the query, grid layout, titles and report file.
        /// </summary>
        private static DataRow CommandInfo;
        private static SqlCommand cmd;
        /// <summary>
        /// Kept static so the browse key handlers can read its fields and show it again.
        /// </summary>
        private static FrmLoc _frmSearch;
        static FormBrowse oBrowse;
        /// <summary>
        /// Stays -1 until a query runs, then becomes 1 or 2 from KindReport, and F7 passes it to
        /// ReportManager.
        /// </summary>
        private static int KindStyleReport = -1;

        #region Hàm main
        public override void Run()
        {
            Namespace = "Fabktscbp";
            try
            {
                //Lấy thông tin command của Menu
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
                
                // Without a command row nothing can be queried, so the user is told and the
                // process ends.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(285, SysObj,
                       "Chưa khai báo command hoặc command ngầm định sai!"
                       , SysObj.GetOption("CHECKNOTE").ToString(),
                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    System.Environment.Exit(0);
                    return;
                }
                M_ngay_ct0 =(DateTime) SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();
                // The bar column is used when M_LAN is "V", otherwise bar2.
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());

                // Blocks here; every query and the browse window run inside the dialog's OK
                // handler, and control returns only when the dialog closes.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Reached after the dialog closes or after an error is logged, and it ends the process
            // either way.
            System.Environment.Exit(0);
        }
        #endregion

        #region Hien ra bao cao
        /// <summary>
        /// isFirstLoad true builds and shows a new browse window. False rebinds the existing
        /// oBrowse, so it needs an earlier first load. KindReport true gives report style 1 and
        /// false gives style 2.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object nam, object ky1, object ky2, string filter, bool KindReport)
        {
            try
            {
                // A fresh DataSet each call, so re-adding tables named tbInfo and tbDetail does
                // not clash with the previous call's tables.
                DataSourceReport = new DataSet();
                DataTable dt1;

                DataTable tbInfo = new DataTable("tbInfo");
                tbInfo.Columns.Add("nam");
                tbInfo.Rows.Add(nam.ToString() );
                DataSourceReport.Tables.Add(tbInfo);
                //  tim kiem
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // store_proc may hold several names split by '|', and only the first is run.
                    // For example, "a|b" runs a.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @nam ,@ky1, @ky2, @advance";
                    cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = nam;
                    cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = ky1;
                    cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = ky2;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;

                    DataSet ds = SysObj.ExcuteReader(cmd);

                    /* Lay tbdetail de hien ra*/
                    dt1 = ds.Tables[0];
                    // A DataTable can belong to one DataSet only, so it is removed from the query
                    // result before being added to DataSourceReport.
                    ds.Tables.Remove(dt1);
                    dt1.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dt1);

                    KindStyleReport = (KindReport) ? 1 : 2;

                    // The grid layout name, chosen by language and cut at the first '|' like the
                    // procedure name.
                    string vformBrowseName = CommandInfo[M_LAN.Equals("V") ? "Vbrowse1" : "Ebrowse1"].ToString().Split('|')[0];

                    oBrowse = new FormBrowse(SysObj, dt1.DefaultView, vformBrowseName);

                    /* Gia tri mac dinh*/
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                    /// Row Color
                    oBrowse.SetRowColorByTag("ftag", "0");
                }
                else
                {
                    // Same query as the first load, but the result goes into the oBrowse created
                    // then.
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @nam ,@ky1, @ky2, @advance";
                    cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = nam;
                    cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = ky1;
                    cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = ky2;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;

                    DataSet ds = SysObj.ExcuteReader(cmd);

                    dt1 = ds.Tables[0];
                    ds.Tables.Remove(dt1);
                    dt1.TableName = "tbDetail";

                    KindStyleReport = (KindReport) ? 1 : 2;

                    // Gan source
                    oBrowse.frmBrw.oBrowse.DataSource = dt1.DefaultView;
                    DataSourceReport.Tables.Add(dt1);
                    // Summaries are cleared and rebuilt so the totals match the new rows.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Fabktscbp_1";
                    oBrowse.ShowDialog();
                    // Runs only after the modal browse window has closed.
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the dialog again in refresh mode, so its OK rebinds the existing grid instead of
        /// opening a new one. Focus is queued at Background priority so it lands after the form is
        /// visible. The Closing handler turns a close into a hide, which keeps the form available
        /// for the next CTRL_L.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmSearch.txtNam.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            });
        }

        #region Cap nhat lai du lieu
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            // A value of "1" in the report-template box selects style 2, and anything else selects
            // style 1.
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1")) KindReport = false;

            // Reads the dialog's text boxes as they are now, so the refresh uses whatever the user
            // last entered.
            StartUp.CallGridVouchers(false, _frmSearch.txtNam.Text, _frmSearch.txtTuKy.Text, _frmSearch.txtDenKy.Text, _frmSearch.GetFilter(), KindReport);
        }
        #endregion

        #region Bao cao
        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from the command row's rep_file column, and the style is the
            // one set by the last query.
            ReportManager repMan = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // tbDetail is adjusted from the grid before the preview and reset afterward.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            repMan.Preview(DataSourceReport);
            LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
        #endregion
        #endregion
    }
}
