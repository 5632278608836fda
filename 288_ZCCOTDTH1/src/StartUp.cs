/*
 * Starts the report and keeps its shared state in static fields. Run reads the menu's command row
 * and splits its parameter into Loc_ps and Loai_ps. It then shows FrmLoc modally. OK on that form
 * calls CallGridVouchers. On the first call it builds the stored-procedure command, loads tbDetail
 * and opens a modal browse with key handlers: F7 previews the report, Ctrl+R reloads with the
 * form's current values, and Ctrl+L shows the filter form again. A refresh call (isFirstLoad
 * false) depends on the cmd and oBrowse created by an earlier first call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor;
using JalroTra;
using System.Diagnostics;
using SmReport;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;


namespace ZCCOTDTH1
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds tbInfo, written by FrmLoc, and tbDetail, written here. The whole set is passed to
        /// the report preview.
        /// </summary>
        public static System.Data.DataSet DataSourceReport = new System.Data.DataSet();
        /// <summary>
        /// Passed unchanged to ReportManager on every preview, together with nhom_bc.
        /// </summary>
        static int KindStyleReport = -1;
        static string nhom_bc = "";
        public static string Loai_ps = "";
        public static string Loc_ps = "";
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;

        static FrmLoc _frmSearch;
        /// <summary>
        /// False while the browse is open. The Closing handler added by Ctrl+L then cancels closing
        /// of the filter form and hides it instead.
        /// </summary>
        private static bool browseClosed;
        static FormBrowse oBrowse;
        static DataRow CommandInfo;
        static SqlCommand cmd;
        public override void Run()
        {
            Namespace = "ZCCOTDTH1";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // A missing command row shows a message and returns without opening any form.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3730, SysObj, @"Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Shutdown happens only when not running inside the ZalnoVel host.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // The parameter must have at least two ';'-separated parts, Loc_ps first. With
                // fewer, the indexing throws and the catch below logs it.
                string[] strSpLit = CommandInfo["parameter"].ToString().Split(';');
                
                Loc_ps = strSpLit[0];
                Loai_ps = strSpLit[1];
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (M_LAN != "V")
                    _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                
                // Blocks until the filter form closes. The whole browse session runs inside its OK
                // handler.
                _frmSearch.ShowDialog();              
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// isFirstLoad true builds everything and blocks in the browse dialog. False only changes
        /// the parameter values and rebinds the existing browse.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, Object StartDate, Object EndDate, string filter)
        {
            try
            {
                DataTable tbDetail;

                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // The stored-procedure name comes from the command row. The dates and the
                    // filter text are sent as parameters.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition";
                    // Dates go as 8-digit year-month-day text, or "" when the value's text is
                    // empty.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;

                    DataSet tbDetail1 = SysObj.ExcuteReader(cmd);
                    // The table is taken out of its returned DataSet because a DataTable can
                    // belong to only one DataSet, and it must be added to DataSourceReport.
                    tbDetail = tbDetail1.Tables[0];
                    tbDetail1.Tables.Remove(tbDetail);
                    tbDetail.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(tbDetail);
                    // GetTableShow supplies the column layout for the browse, chosen by language.
                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, GetTableShow());
               

                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    oBrowse.SetRowColorByTag("tag", "0");
                    if (M_LAN != "V")
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                }
                else //Ctrl -R
                {
                    // Reuses the command from the first load and replaces only the parameter
                    // values.
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Condition"].Value = filter;
                    // The old tbDetail is removed first so the new table can take its name.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    DataSet tbDetail1 = SysObj.ExcuteReader(cmd);
                    
                    tbDetail = tbDetail1.Tables[0];
                    tbDetail1.Tables.Remove(tbDetail);
                    tbDetail.TableName = "tbDetail";
                    string ShowTable1 = GetTableShow();
                    // The field layout and sum list are rebuilt from the new table before it is
                    // bound.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, ShowTable1, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, ShowTable1);
                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                    DataSourceReport.Tables.Add(tbDetail);

                    // Old summary definitions are cleared before UpdateSumaryFields recreates
                    // them.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                // After the browse closes, browseClosed lets the Closing handler allow a real
                // close. Closing the filter form then ends Run's ShowDialog.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ZCCOTDTH1_0";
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

        /// <summary>
        /// Sets isFirstLoad to false so the next OK refreshes the open browse, then shows the
        /// hidden filter form. Each press attaches another Closing handler, and each one behaves
        /// the same way.
        /// </summary>
        static void oBrowse_CTRL_L(Object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = System.Windows.Visibility.Visible;
            _frmSearch.txtNgay_ct1.Focus();
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler(
                delegate(Object ss, System.ComponentModel.CancelEventArgs ee)
                {
                    if (browseClosed) return;
                    ee.Cancel = true;
                    _frmSearch.Visibility = System.Windows.Visibility.Hidden;
                });
        }

        /// <summary>
        /// Reloads with the filter form's current values without showing it.
        /// </summary>
        static void oBrowse_CTRL_R(Object sender, EventArgs e)
        {

            string filter = _frmSearch.GetFilter();
            bool mFilter = true;

            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                mFilter = false;


            CallGridVouchers(false, _frmSearch.txtNgay_ct1.Value, _frmSearch.txtNgay_ct2.Value, filter);
        }

        /// <summary>
        /// Passes the browse grid and DataSourceReport to DSCopyWithFilter for tbDetail before the
        /// preview, and calls ResetFilter on tbDetail afterwards.
        /// </summary>
        static void oBrowse_F7(Object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, nhom_bc);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            rm.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Returns the Vbrowse1 column of the command row when M_LAN is "V", otherwise ebrowse1.
        /// </summary>
        public static string GetTableShow()
        {
            string returnText = string.Empty;
            if (M_LAN == "V")
                returnText = CommandInfo["Vbrowse1"].ToString();
            else
                returnText = CommandInfo["ebrowse1"].ToString();
            return returnText;
        }
    }
}
