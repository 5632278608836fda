/*
 * Runs a two-level voucher report. Run loads the menu's command settings and opens the filter
 * form. A query calls a stored procedure whose first two result sets become a master table tbPh
 * and a detail table tbCt, linked on recid. The first query, CallGridVouchers, builds the shared
 * SqlCommand and the FormBrowse2 window and wires its key events. Later queries from the CTRL_R
 * event reuse that command's parameters and rebind the existing grids. CommandInfo, cmd, dtInfo,
 * DataSourceReport and oBrowse are static state shared by these steps, so CallGridVouchers must
 * run before any refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using JalroTra;
using SysLib;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using LorlaNor;
using SmErrorLib;
using LorlaNor.SM.FormBrowse2;
using Infragistics.Windows.DataPresenter;

namespace ELDELOR8
{    
    class StartUp : StartupBase
    {
        /// <summary>
        /// Builds the browse window when isFirstLoad is true. Otherwise it reruns the existing
        /// command with new filter values and rebinds both grids in place.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter, int chi_cl_ck, string MaVT
            , int KindReport)
        {
            try
            {
                // The first load hands everything to CallGridVouchers, including showing the
                // window modally.
                if (isFirstLoad)                                
                    CallGridVouchers(StartDate, EndDate, filter, chi_cl_ck, KindReport);
                else
                {
                    string tbPhName = "";
                    string tbCtName = "";

                    string[] name_report_tables;
                    string[] name_report_subtables;
                    // An M_LAN of "V" selects the VBrowse columns, and any other language selects
                    // EBrowse.
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        string report_tables = CommandInfo["VBrowse1"].ToString().Trim();
                        name_report_tables = report_tables.Split('|');

                        string report_subtables = CommandInfo["VBrowse2"].ToString().Trim();
                        name_report_subtables = report_subtables.Split('|');
                    }
                    else
                    {
                        string report_tables = CommandInfo["EBrowse1"].ToString().Trim();
                        name_report_tables = report_tables.Split('|');

                        string report_subtables = CommandInfo["EBrowse2"].ToString().Trim();
                        name_report_subtables = report_subtables.Split('|');
                    }

                    // The browse setting is split on '|', and its first two parts name the master
                    // and detail layouts. A value with no '|' throws at index 1 and ends in the
                    // catch below.
                    tbPhName = name_report_tables[0];
                    tbCtName = name_report_tables[1];

                    DataSourceReport = new DataSet();

                    // Parameters are looked up by name, so they must already exist on cmd from
                    // CallGridVouchers, and only their values change. A blank date is sent as an
                    // empty string. Any other date is sent as eight digits, year, month and day,
                    // with no separators.
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@Chi_cl_ck"].Value = chi_cl_ck;
                    // The procedure must return at least two result sets, or Tables[1] throws.
                    DataSet ds = JalroTra.Sql.ExcuteReader(cmd);

                    DataTable dtPh = ds.Tables[1];
                    DataTable dtCt = ds.Tables[0];

                    // Tables are detached first because a DataTable can belong to only one DataSet
                    // at a time.
                    ds.Tables.Remove(dtPh);
                    ds.Tables.Remove(dtCt);
                    // The names cross over. Result set 0, held in dtCt, becomes tbPh, and result
                    // set 1, held in dtPh, becomes tbCt. This matches the order the tables are
                    // added below, so tbPh is Tables[0].
                    dtCt.TableName = "tbPh";
                    dtPh.TableName = "tbCt";

                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dtCt);
                    DataSourceReport.Tables.Add(dtPh);
                    // dtInfo is copied because the original can't join a second DataSet. Its one
                    // row holds the queried StartDate and EndDate, or null for a blank value.
                    dtInfo.Rows[0]["StartDate"] = string.IsNullOrEmpty(StartDate.ToString()) ? (object)DBNull.Value : (DateTime)StartDate;
                    dtInfo.Rows[0]["EndDate"] = string.IsNullOrEmpty(EndDate.ToString()) ? (object)DBNull.Value : (DateTime)EndDate;
                    DataSourceReport.Tables.Add(dtInfo.Copy());

                    // The parent column is tbPh.recid and the child column is tbCt.recid. Passing
                    // false creates no constraints, so duplicate master recids and orphan detail
                    // rows do not throw.
                    DataColumn col1 = dtCt.Columns["recid"];
                    DataColumn col2 = dtPh.Columns["recid"];
                    string relationName = "Stt_rec_Relation";

                    DataRelation relation = new DataRelation(relationName, col1, col2, false);
                    DataSourceReport.Relations.Add(relation);

                    // Each grid's layouts are cleared and rebuilt from its layout name and new
                    // table. Its data source is then swapped for that table's default view.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    FieldLayout fl1 = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.frmBrw.oBrowse, tbPhName, DataSourceReport.Tables[0]);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl1);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.frmBrw.oBrowse, tbPhName);
                    oBrowse.frmBrw.oBrowse.DataSource = DataSourceReport.Tables[0].DefaultView;

                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    FieldLayout fl2 = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.frmBrw.oBrowseCt, tbCtName, DataSourceReport.Tables[1]);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fl2);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.frmBrw.oBrowseCt, tbCtName);
                    oBrowse.frmBrw.oBrowseCt.DataSource = DataSourceReport.Tables[1].DefaultView;

                    // Summary definitions on the master layout are cleared before
                    // UpdateSumaryFields rebuilds the totals. The active record is set last, after
                    // the data is bound.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                // Errors from the refresh are logged through ErrorLog. The first-load path shows
                // its own errors in a message box.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Holds tbPh, tbCt and a copy of TbInfo, plus their relation. It is replaced on every
        /// query and read by the F7 preview.
        /// </summary>
        public static System.Data.DataSet DataSourceReport = new System.Data.DataSet();
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();
            int chi_cl_ck;
            // IsChecked is a nullable bool, so a null state counts as unchecked and sends 0.
            if (_frmLoc.ChkChi_cl_ck.IsChecked == true)
                chi_cl_ck = 1;
            else
                chi_cl_ck = 0;
            // This is always a refresh. The int.Parse of the report template value runs before
            // QueryData's try block, so a non-numeric value throws out of this handler.
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, chi_cl_ck, _frmLoc.txtMaVT.Text.Trim(),
                int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
        }
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            // The same filter form instance is shown again, with focus on the start date.
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            // Closing is cancelled and the form is hidden instead, so it keeps its filter values
            // for the next CTRL_L. Each call adds another such handler.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The rep_file setting names the report file.
            SmReport.ReportManager rp_o = new SmReport.ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            // The master grid and tbPh go to DSCopyWithFilter before the preview. ResetFilter is
            // applied to tbPh after it, so the shared DataSourceReport is restored for later use.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            rp_o.Preview(DataSourceReport);
            LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "tbPh");
        }
        /// <summary>
        /// One-row table of the report's start and end dates. Run creates it with today's date in
        /// both columns.
        /// </summary>
        public static DataTable dtInfo;
        
        /// <summary>
        /// The process always ends in this method. Environment.Exit runs after the filter dialog
        /// closes, or after any exception caught below.
        /// </summary>
        public override void Run()
        {
            Namespace = "ELDELOR8";
            try
            {
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(new object[] { DateTime.Now.Date, DateTime.Now.Date });

                // When this menu has no command settings, no form is shown and the process exits.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            System.Environment.Exit(0);
        }
        private static System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand();
        /// <summary>
        /// CallGridVouchers replaces this command with a new one holding four named parameters, and
        /// the refresh path reuses those parameters.
        /// </summary>
        private static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
        public static System.DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string sqlTableView = "v_ELDELOR8";
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";
        public static string TableName = "ct70";
        
        private static FormLoc _frmLoc;
        private static System.Data.DataRow CommandInfo;
        static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        /// <summary>
        /// Name of the stored procedure used by the last first-load query.
        /// </summary>
        private static string store = string.Empty;
        /// <summary>
        /// Runs the first query, builds DataSourceReport and the browse window, and wires its key
        /// events. It then blocks in ShowDialog until the window closes.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string filter, int chi_cl_ck, int KindReport)
        {
            try
            {
                string tbPhName = "";
                string tbCtName = "";

                // store_proc is split on '|' and only its first part, the procedure name, is used.
                // That name is joined into the Exec text with four positional parameters. For
                // example, "P|X" gives "Exec P @StartDate , @EndDate , @Condition, @Chi_cl_ck".
                string store_proc = CommandInfo["store_proc"].ToString();
                string[] arrStore = store_proc.Split('|');
                cmd = new SqlCommand();
                store = arrStore[0];
                cmd.CommandText = "Exec " + arrStore[0] + " @StartDate , @EndDate , @Condition, @Chi_cl_ck";

                // Dates follow the same rule as the refresh: empty when blank, otherwise yyyyMMdd.
                // chi_cl_ck is 0 or 1 and is sent as NVarChar.
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", System.Data.SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@Chi_cl_ck", System.Data.SqlDbType.NVarChar).Value = chi_cl_ck;

                DataSet ds = JalroTra.Sql.ExcuteReader(cmd);

                DataTable dtPh = ds.Tables[1];
                DataTable dtCt = ds.Tables[0];

                ds.Tables.Remove(dtPh);
                ds.Tables.Remove(dtCt);
                dtCt.TableName = "tbPh";
                dtPh.TableName = "tbCt";



                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dtCt);
                DataSourceReport.Tables.Add(dtPh);
                // Here dtInfo is copied without first setting its dates. TbInfo therefore carries
                // whatever dtInfo already holds, which is today's date straight after Run.
                DataSourceReport.Tables.Add(dtInfo.Copy());


                DataColumn col1 = dtCt.Columns["recid"];
                DataColumn col2 = dtPh.Columns["recid"];
                string relationName = "Stt_rec_Relation";

                DataRelation relation = new DataRelation(relationName, col1, col2, false);
                DataSourceReport.Relations.Add(relation);

                string[] name_report_tables;
                string[] name_report_subtables;
                if (StartupBase.M_LAN.Equals("V"))
                {
                    string report_tables = CommandInfo["VBrowse1"].ToString().Trim();
                    name_report_tables = report_tables.Split('|');

                    string report_subtables = CommandInfo["VBrowse2"].ToString().Trim();
                    name_report_subtables = report_subtables.Split('|');
                }
                else
                {
                    string report_tables = CommandInfo["EBrowse1"].ToString().Trim();
                    name_report_tables = report_tables.Split('|');

                    string report_subtables = CommandInfo["EBrowse2"].ToString().Trim();
                    name_report_subtables = report_subtables.Split('|');
                }

                tbPhName = name_report_tables[0];
                tbCtName = name_report_tables[1];

                // The window takes the master and detail views directly and links them on recid.
                oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(StartupBase.SysObj, dtCt.DefaultView, dtPh.DefaultView, tbPhName, tbCtName, "recid");


                // F7 previews the report, CTRL_R requeries with the filter form's current values,
                // and CTRL_L reopens the filter form. CTRL_L is bound through the CTRL_R delegate
                // type.
                oBrowse.F7 += new FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                // Cells in the master grid cannot be edited.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "ELDELOR8_Brw";
                oBrowse.ShowDialog();
                // Shutdown runs only after the modal window closes normally. An exception skips it
                // and shows its message instead.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
