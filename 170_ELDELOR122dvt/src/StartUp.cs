/*
 * Drives the report. Run loads the menu's command row and shows FormLoc modally; accepting the
 * filter calls QueryData, whose first call builds a stored-procedure command, runs it and shows
 * the result in a FormBrowseDynamic grid. The command, the browse grid, the filter form and
 * DataSourceReport are static and shared. Later refreshes (FormLoc again via CTRL_L, CTRL_R,
 * template changes) rewrite the parameters of that same command and rerun it. After each query,
 * DataSourceReport holds the rows as tbDetail plus the date info table, which F7 passes to the
 * report preview. Closing the filter dialog from Run or the browse grid ends the process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Infragistics.Windows.DataPresenter;

using DalnoLio;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using LorlaNor;
using LorlaNor.SM.FormBrowseDynamic;
using SmReport4;
using SmErrorLib;

namespace ELDELOR12_2dvt
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// One-row table with StartDate and EndDate; FormLoc writes the chosen dates into row 0 and
        /// CallGridVouchers copies the table into the report data.
        /// </summary>
        public static DataTable dtInfo;

        public static System.Data.DataSet DataSourceReport = new System.Data.DataSet();
        public static string pListVoucher = "HDA";
        /// <summary>
        /// Created with its parameters by CallGridVouchers; QueryData and oBrowse_LoadTemplate
        /// reuse it and look parameters up by name, so they must run after it.
        /// </summary>
        private static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
        private static LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic oBrowse;
        public static DataRow CommandInfo;
        /// <summary>
        /// Kept so the browse grid's CTRL_L and CTRL_R handlers can reshow the form and reread its
        /// fields.
        /// </summary>
        private static FormLoc _frmLoc;
        public static bool isgop_ct = false;
        public static string TableName = "ct70";

        public override void Run()
        {
            StartupBase.Namespace = "ELDELOR12_2dvt";

            try
            {                

                // The row for this menu entry; its bar/bar2, store_proc and rep_file columns
                // supply the title, the procedure name and the report file.
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(System.DateTime));
                dtInfo.Columns.Add("EndDate", typeof(System.DateTime));
                // Both dates start as today, so the report has dates even before the user changes
                // them.
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);
                // With no command row, nothing is shown and the process exits below.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo[IsVie ? "bar" : "bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Reached when the filter dialog closes or setup throws; a successful first accept
            // exits from CallGridVouchers instead.
            Environment.Exit(0);
        }
       
        /// <summary>
        /// First query: builds the shared command, runs it, loads the grid and shows it modally,
        /// then ends the process when the grid closes.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string filter, string loai)
        {
            try
            {
                
                // The browse object is created first because its SelectedFields and JoinClause
                // become the @Select and @Join arguments.
                oBrowse = new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic("ELDELOR12_2dvt.exe", "v_ELDELOR12_2dvt");
                string proc = CommandInfo["store_proc"].ToString().Trim();
                cmd = new System.Data.SqlClient.SqlCommand();
                // Arguments are passed as named parameters in this fixed order; the procedure name
                // comes from the store_proc column.
                cmd.CommandText = "Exec " + proc + " @StartDate , @EndDate , @Condition, @pListVoucher, @Select,@Join,@gop_ct" ;
                // Dates are sent as yyyyMMdd text, or as an empty string when the value prints
                // empty; a non-empty value that is not a DateTime makes the cast throw and lands
                // in the catch.
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.VarChar).Value = (String.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.VarChar).Value = (String.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                cmd.Parameters.Add("@Condition", System.Data.SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@pListVoucher", System.Data.SqlDbType.NVarChar).Value = pListVoucher;
                cmd.Parameters.Add("@Select", System.Data.SqlDbType.NVarChar).Value = oBrowse.SelectedFields;
                cmd.Parameters.Add("@Join", System.Data.SqlDbType.NVarChar).Value = oBrowse.JoinClause;
                cmd.Parameters.Add("@gop_ct", System.Data.SqlDbType.Char).Value = isgop_ct ? "1" : "0";
                // The first result set holds the rows to browse.
                System.Data.DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
                DataTable tbbrows = ds.Tables[0];
                // A DataTable can belong to only one DataSet, so it is removed from ds before
                // being added to DataSourceReport. dtInfo is added as a copy for the same reason,
                // which leaves the original free for FormLoc to edit.
                ds.Tables.Remove(tbbrows);
                tbbrows.TableName = "tbDetail";
                DataSourceReport = new System.Data.DataSet();
                DataSourceReport.Tables.Add(tbbrows);
                DataSourceReport.Tables.Add(dtInfo.Copy());

                oBrowse.ObrowseView = tbbrows.DefaultView;
                // Hot keys: F7 previews the report, CTRL_L reopens the filter form, CTRL_R reruns
                // with the current filter, and LoadTemplate reruns with another column layout.
                oBrowse.F7 += new FormBrowseDynamic.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_L += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.CTRL_R += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.LoadTemplate += new FormBrowseDynamic.GridLoadTemplate(oBrowse_LoadTemplate);
                oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[IsVie ? "bar" : "bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "ELDELOR12_2dvtBrw";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // The grid is modal, so this runs when it closes and ends the program.
            Environment.Exit(0);
        }

        /// <summary>
        /// Reruns the shared command with the template's select list and join, keeping the last
        /// dates and filter. Looking up "tbInfo" finds the table named TbInfo because DataSet table
        /// lookup ignores case when only one table matches.
        /// </summary>
        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            cmd.Parameters["@Select"].Value = select;
            cmd.Parameters["@Join"].Value = join;

            DataTable tbInfo = StartUp.DataSourceReport.Tables["tbInfo"].Copy();
            DataSourceReport = new System.Data.DataSet();
            System.Data.DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
            DataTable tbbrows = ds.Tables[0];
            tbbrows.TableName = "tbDetail";
            ds.Tables.Remove(tbbrows);
            
            DataSourceReport = new System.Data.DataSet();
            DataSourceReport.Tables.Add(tbbrows);
            DataSourceReport.Tables.Add(tbInfo);
            
            // The browse form is reinitialised before the new view is assigned.
            oBrowse.InitFormBrowse();
            oBrowse.ObrowseView = tbbrows.DefaultView;

        }
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter, string MaVT, string loai)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, loai);
                }

                else
                {
                    // The info table carried into the new report data is copied from the previous
                    // DataSourceReport.
                    DataTable tbInfo = StartUp.DataSourceReport.Tables["tbInfo"].Copy();
                    DataSourceReport = new System.Data.DataSet();

                    cmd.Parameters["@StartDate"].Value = (String.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                    cmd.Parameters["@EndDate"].Value = (String.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@pListVoucher"].Value = pListVoucher; 
                    cmd.Parameters["@gop_ct"].Value = isgop_ct ? "1" : "0";
                    System.Data.DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
                    DataTable tbbrows = ds.Tables[0];
                    ds.Tables.Remove(tbbrows);
                    tbbrows.TableName = "tbDetail";
                    DataSourceReport = new System.Data.DataSet();
                    DataSourceReport.Tables.Add(tbbrows);
                    DataSourceReport.Tables.Add(tbInfo);
                    oBrowse.ObrowseView = tbbrows.DefaultView;
                    // Summaries are cleared and rebuilt so the totals match the new rows.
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
        /// <summary>
        /// Rereads the current values of the hidden filter form, requeries, and moves to the first
        /// record when any rows came back.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, _frmLoc.txtMaVT.Text.Trim(), _frmLoc.txtLoaiPN.Text);

            if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
        }

        /// <summary>
        /// Reshows the hidden filter form without a modal loop; setting isFirstLoad to false makes
        /// its next accept refresh this grid. The Closing handler cancels the close, calls
        /// SetControl and hides the form, so the instance stays usable for later CTRL_L and CTRL_R
        /// presses.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            SysFunc.GetControl(_frmLoc);
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                SysFunc.SetControl(_frmLoc);
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Builds the report from the command row's rep_file and previews the current
        /// DataSourceReport (tbDetail plus the info table).
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oReport = new ReportManager(CommandInfo["rep_file"].ToString());
            oReport.Preview(DataSourceReport);
        }

        /// <summary>
        /// Runs when the grid lays out its fields. Every field of the first layout becomes
        /// read-only: voucher-number fields and code fields get the link styles from BrowseHelper,
        /// and the rest get a plain editor.
        /// </summary>
        static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {

            XamDataGrid xdg = sender as XamDataGrid;
            Style linkVcCellStyle = new Style(typeof(XamTextEditor), BrowseHelper.LinkVcCellStyle);
            linkVcCellStyle.Setters.Add(new Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true));

            Style linkCellStyle = new Style(typeof(XamTextEditor), BrowseHelper.LinkCellStyle);
            linkCellStyle.Setters.Add(new Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true));

            Style noborderStyle = new Style(typeof(XamTextEditor));
            noborderStyle.Setters.Add(new Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true));

            foreach (Field f in xdg.FieldLayouts[0].Fields)
            {
                string field = f.Name.ToLower();
                if (BrowseHelper.IsVcNo(field)) f.Settings.EditorStyle = linkVcCellStyle;
                else if ((BrowseHelper.IsCodeField(field))) f.Settings.EditorStyle = linkCellStyle;
                else f.Settings.EditorStyle = noborderStyle;
            }
        }
    }
}
