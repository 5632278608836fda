using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

namespace ZCCOTDTH3
{
    /// <summary>
    /// Module entry (after the ZCCOTD family's, 288_ZCCOTDTH1 and 020_ZCCOTDBK3): reads the menu
    /// command, shows the filter FrmLoc; its OK runs the command's store_proc with the period and the
    /// condition as parameters and shows the rows in a browse (Vbrowse1/Ebrowse1), with F7 print,
    /// Ctrl+R reload and Ctrl+L filter again.
    /// </summary>
    public class StartUp : StartupBase
    {
        static FrmLoc _frmSearch;
        private static bool browseClosed;
        static FormBrowse oBrowse;
        static DataRow CommandInfo;
        static SqlCommand cmd;
        public static DataSet DataSourceReport = new DataSet();

        public override void Run()
        {
            Namespace = "ZCCOTDTH3";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3730, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString());
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs the procedure with @StartDate, @EndDate (yyyyMMdd) and @Condition. The first call
        /// builds the command and opens the browse; later calls (Ctrl+R, the filter after Ctrl+L) set
        /// the values and rebind the grid.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string filter)
        {
            try
            {
                if (isFirstLoad)
                {
                    cmd = new SqlCommand("Exec " + CommandInfo["store_proc"] + " @StartDate, @EndDate, @Condition");
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar);
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar);
                }
                cmd.Parameters["@StartDate"].Value = string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters["@EndDate"].Value = string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@Condition"].Value = filter;

                DataSet data = SysObj.ExcuteReader(cmd);
                if (data == null || data.Tables.Count == 0)
                    return;
                DataTable dt = data.Tables[0];
                data.Tables.Remove(dt);
                dt.TableName = "tbDetail";
                if (DataSourceReport.Tables.Contains("tbDetail"))
                    DataSourceReport.Tables.Remove("tbDetail");
                DataSourceReport.Tables.Add(dt);

                string tableShow = GetTableShow();
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowse(SysObj, dt.DefaultView, tableShow);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "ZCCOTDTH3_0";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
                else
                {
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, dt);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.txtNgay_ct1.Focus();
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, _frmSearch.txtNgay_ct1.Value, _frmSearch.txtNgay_ct2.Value, _frmSearch.GetFilter());
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), -1, "");
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            report.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        public static string GetTableShow()
        {
            return CommandInfo[M_LAN == "V" ? "Vbrowse1" : "Ebrowse1"].ToString();
        }
    }
}
