/*
 * Drives a filter-then-browse report screen that is backed by one stored procedure. Run reads the
 * language, currency and period settings and the command row for Menu_Id, builds a one-row date
 * table and shows the filter dialog. CallGridVouchers builds the static cmd, loads the first
 * result table into a browse form and wires its keys. Later refreshes (QueryData with isFirstLoad
 * false, CTRL_R, reload) only change parameters on that same cmd. All shared state is static: cmd,
 * oBrowse, tbMain, _frmLoc and DataSourceReport.
 */
using LorlaNor.SM;
using System;
using System.Collections.Generic;
using System.Data;
using Infragistics.Windows.DataPresenter;                       
using System.Data.SqlClient;     
using LorlaNor;
using System.Windows;
using System.Windows.Threading;
using SmErrorLib;
namespace ELDELOR1_2
{
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Report source handed to the preview on F7; it is rebuilt after each query from a "tbPh"
        /// copy of the rows and a copy of the date table, so the report and the grid hold separate
        /// tables.
        /// </summary>
        public static System.Data.DataSet DataSourceReport = new System.Data.DataSet();
        public static string pListVoucher="HDA;HDX";
        static SqlCommand cmd1 = new SqlCommand();
        public static DataTable dtInfo;
        static LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic oBrowse;
        /// <summary>
        /// Built by CallGridVouchers; later refreshes look up its parameters by name, so they need
        /// that call to have run first.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static string strLan = string.Empty;
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string TableName = "ct70";
        /// <summary>
        /// Assigned only in oBrowse_ReLoadDataSource, and oBrowse_LoadTemplate copies it, so a
        /// reload has to come before a template load.
        /// </summary>
        static DataTable tbMain = null;
        public override void Run()
        {
            Namespace = "ELDELOR1_2";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                // One row with today's date as both StartDate and EndDate; each query copies this
                // table into the report set.
                dtInfo.Rows.Add(new object[] { DateTime.Now.Date, DateTime.Now.Date });
                // With no command row for the menu id, the filter form is not shown and Run goes
                // straight to the exit below.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    // The title comes from the "bar" column when M_LAN is "V" and from "bar2"
                    // otherwise, passed through Cat_Dau; the browse window title is chosen the
                    // same way.
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                   
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Reached after the dialog closes or after an error, and ends the process with code 0
            // either way.
            System.Environment.Exit(0);
        }
        public static void CallGridVouchers(object StartDate, object EndDate, string filter,int KieuLoc,string loai)
        {
            try
            {
                oBrowse = new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic(SysObj, "ELDELOR1_2.exe", "v_ELDELOR1_2");
                // Only the first '|'-separated part of store_proc is used, as the procedure name.
                string[] arr = CommandInfo["store_proc"].ToString().Split(new char[] { '|' });              
                cmd = new System.Data.SqlClient.SqlCommand();
                // Arguments are passed by position, so this order must match the procedure's
                // parameter order.
                cmd.CommandText = "Exec " + arr[0] + " @StartDate , @EndDate , @Condition, @pListVoucher, @KindFilter,@Select,@Join";
                // Dates are sent as eight-digit year-month-day text; a value whose ToString is
                // empty is sent as an empty string instead of being cast.
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", System.Data.SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@pListVoucher", System.Data.SqlDbType.NVarChar).Value = pListVoucher;
                cmd.Parameters.Add("@KindFilter", System.Data.SqlDbType.Int).Value = KieuLoc;
                cmd.Parameters.Add("@Select", System.Data.SqlDbType.NVarChar).Value = oBrowse.SelectedFields;
                cmd.Parameters.Add("@Join", System.Data.SqlDbType.NVarChar).Value = oBrowse.JoinClause;
                DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                // Only the first result table is used.
                DataTable tbData = ds.Tables[0];
                ds.Tables.Remove(tbData);
                tbData.TableName = "tbMain";
                // The report works from a copy named "tbPh" while tbData feeds the grid view.
                DataTable tbPhieu = tbData.Copy(); tbPhieu.TableName = "tbPh";
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(tbPhieu);

                DataSourceReport.Tables.Add(dtInfo.Copy());

                // When the browse form has no BrowseFields, they fall back to the command row's
                // VBrowse1 column (M_LAN "V") or EBrowse1, trimmed.
                if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                {
                    if (M_LAN.Equals("V"))
                    {
                        oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Trim();
                    }
                    else
                    {
                        oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Trim();
                    }
                }

                oBrowse.ObrowseView = tbData.DefaultView;
                oBrowse.frmBrw.Loaded += new RoutedEventHandler((object s, RoutedEventArgs e) =>
                {
                    // Queued at Background priority so the single-field sort on label click is
                    // applied after the dispatcher has handled higher-priority loading work.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>

                        {
                            oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.SortByOneFieldOnly;
                        }));
                });

                // These handlers reach the form through the static oBrowse field, which this call
                // overwrites with a new instance.
                oBrowse.F7 += new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.LoadTemplate += new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic.GridLoadTemplate(oBrowse_LoadTemplate);
                oBrowse.ReLoadDataSource += new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic.GridReLoadDataSource(oBrowse_ReLoadDataSource);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "ELDELOR1_2_1";
                // Blocks until the browse window closes, then ends the application.
                oBrowse.ShowDialog();
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs the stored command again with new select and join clauses; the dates, filter and
        /// kind keep whatever values the last query set.
        /// </summary>
        static void oBrowse_ReLoadDataSource(string select, string join)
        {
            cmd.Parameters["@Select"].Value = select;
            cmd.Parameters["@Join"].Value = join;
            DataSet ds = SysObj.ExcuteReader(cmd);
            // tbMain keeps its own copy and the grid gets a further copy, so later template loads
            // start from the result as fetched.
            tbMain = ds.Tables[0].Copy();
            tbMain.TableName = "tbMain";
            oBrowse.frmBrw.oBrowse.DataSource = tbMain.Copy().DefaultView;
        }
        
        /// <summary>
        /// Rebuilds the report set and the grid's field layout from tbMain, using vbrowse to
        /// describe the columns; summaries are cleared and then regenerated by UpdateSumaryFields.
        /// </summary>
        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            // "tbInfo" finds the table named "TbInfo" because DataSet table names are matched
            // case-insensitively when no other table differs only by case.
            DataTable tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
            DataSourceReport = new DataSet();
           DataTable tbPhieu = tbMain.Copy(); tbPhieu.TableName = "tbPh";
            DataSourceReport = new DataSet();
            DataSourceReport.Tables.Add(tbPhieu);
            DataSourceReport.Tables.Add(tbInfo.Copy());
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as JalroTra.BasicGridView, vbrowse, tbMain.Copy());
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
            oBrowse.frmBrw.oBrowse.DataSource = tbMain.Copy().DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter, int KieuLoc,  string MaVT, string loai)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, KieuLoc, loai);
                }
                else
                {
                    DataTable tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
                    DataSourceReport = new DataSet();
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Condition"].Value = filter;
                   cmd.Parameters["@pListVoucher"].Value = pListVoucher;
                    cmd.Parameters["@KindFilter"].Value = KieuLoc;
                    DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                    DataTable tbData = ds.Tables[0];
                    ds.Tables.Remove(tbData);
                    tbData.TableName = "tbMain";
                    DataTable tbPhieu = tbData.Copy(); tbPhieu.TableName = "tbPh";
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(tbPhieu);
                    DataSourceReport.Tables.Add(tbInfo.Copy());
                    oBrowse.ObrowseView = tbData.DefaultView;
                    // Summaries are cleared before UpdateSumaryFields so they are regenerated for
                    // the new rows.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                // Errors here go to ErrorLog instead of a message box.
                ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();
            // Reads the current values from the filter form; cbKieuLoc must hold text that
            // converts to an int.
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter,Convert.ToInt32(_frmLoc.cbKieuLoc.Value.ToString()), _frmLoc.txtMaVT.Text.Trim(),_frmLoc.txtLoaiPN.Text);
            // After a refresh, the first record becomes active when there is one.
            if (oBrowse.DataGrid.Records.Count > 0)
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
            }
        }


        /// <summary>
        /// Shows the filter form again as a non-modal window and marks that the next query is not
        /// the first load.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;

            _frmLoc.TxtStartDateTime.Focus();
            LorlaNor.SysFunc.GetControl(_frmLoc);
            // Cancelling Closing and hiding the form keeps the same FormLoc instance alive, since
            // CTRL_R and later reopenings read from it.
            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler((object ss, System.ComponentModel.CancelEventArgs ee) =>
            {
                ee.Cancel = true;
                LorlaNor.SysFunc.SetControl(_frmLoc);
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            });
        }
        /// <summary>
        /// Previews the report named by rep_file using DataSourceReport; tbPh is adjusted from the
        /// grid before the preview, and ResetFilter is applied to it afterward.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager _oReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            _oReport.Preview(DataSourceReport);
            LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "tbPh");
        }

        private static FormLoc _frmLoc;
    }
}
