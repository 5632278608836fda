/*
 * Runs a report that loads header and detail rows from a stored procedure and shows them in a
 * two-grid browse window. Run reads system options and the menu's command row, then opens the
 * filter form FormLoc. CallGridVouchers builds the SqlCommand, runs it, and puts the two result
 * tables, linked on recid, into DataSourceReport. It then opens the browse window and shuts the
 * application down when that window closes. Later refreshes through QueryData reuse the static
 * cmd, oBrowse, CommandInfo and _frmLoc, so CallGridVouchers must run first. Ctrl+R re-queries,
 * Ctrl+L shows the filter form again, and F7 previews the report from DataSourceReport.
 */
using System;
using System.Data;
using System.Windows.Controls;
using JalroTra;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using SmReport;
using Application=System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Menu = System.Windows.Controls.Menu;

namespace ELDELOR5
{
    class StartUp:StartupBase
    {
        /// <summary>
        /// Replaced by each query; holds tbPh, tbCt and a copy of TbInfo, and F7 reads it for the
        /// report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Set once in Run to a single row with today's date as both StartDate and EndDate.
        /// </summary>
        public static DataTable dtInfo; 
        static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        public static string sqlTableView = "v_ELDELOR5";
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";
        private static SqlCommand cmd1 = new SqlCommand();
        /// <summary>
        /// CallGridVouchers creates this command and adds its five parameters; QueryData later sets
        /// those same parameters by name, so it fails until CallGridVouchers has run.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// The command row for Menu_Id; later code reads its bar, bar2, store_proc, VBrowse1/2,
        /// EBrowse1/2 and rep_file columns.
        /// </summary>
        private static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static String M_ma_nt0;
        public static String TableName = "ct70";
        private static String store = string.Empty;
        /// <summary>
        /// Kept so the Ctrl+R handler can read the current filter values and the Ctrl+L handler can
        /// show the same form again.
        /// </summary>
        private static FormLoc _frmLoc;
        public override void Run()
        {
            Namespace = "ELDELOR5";

            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);
                // With no command row for this menu, no form is shown and Run returns without a
                // message.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    // M_LAN "V" selects the bar column and any other value selects bar2.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")?CommandInfo["bar"].ToString():CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        public static void CallGridVouchers(object StartDate, object EndDate, string filter, int chi_cl_ck,int hien_hd_pxk, int KindReport)
        {
            try
            {
                string maCotView = string.Empty, tenCotView = string.Empty;
                string maCotChiTiet = string.Empty, tenCotChiTiet = string.Empty;
                // store_proc may hold several names separated by '|'; only the first is run, so
                // "spA|spB" executes spA.
                String[] sp_store = CommandInfo["store_proc"].ToString().Split(new char[] { '|' });
                cmd = new SqlCommand();
                store = sp_store[0];

                // The procedure name is joined into the command text, while the filter values go
                // in as parameters.
                cmd.CommandText = "Exec " + sp_store[0] + " @StartDate , @EndDate , @Condition, @Chi_cl_ck, @Hien_hd_pxk";

                // An empty value is sent as ""; any other value must be a DateTime, or the cast
                // throws and the catch below shows the message. Dates are sent as eight-digit
                // yyyyMMdd text.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value =string.IsNullOrEmpty(StartDate.ToString())? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString())?"":String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                // The integer flags are sent through NVarChar parameters.
                cmd.Parameters.Add("@Chi_cl_ck", SqlDbType.NVarChar).Value = chi_cl_ck;
                cmd.Parameters.Add("@Hien_hd_pxk", SqlDbType.NVarChar).Value = hien_hd_pxk;
                // The procedure must return at least two result sets: the first holds header rows
                // and the second holds detail rows.
                var sourceTable = Sql.ExcuteReader(cmd);
                var dtct = sourceTable.Tables[1];
                var dtph = sourceTable.Tables[0];
                // A DataTable can belong to only one DataSet, so both tables are removed here
                // before they are added to DataSourceReport.
                sourceTable.Tables.Remove(dtct);
                sourceTable.Tables.Remove(dtph);
                dtph.TableName = "tbPh";
                dtct.TableName = "tbCt";
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dtph);
                DataSourceReport.Tables.Add(dtct);
                // A copy is added so that dtInfo itself stays outside any DataSet and can be
                // copied again on every refresh.
                DataSourceReport.Tables.Add(dtInfo.Copy());
                DataColumn parentColumn;
                DataColumn childColumn;
                parentColumn = dtph.Columns["recid"];
                childColumn = dtct.Columns["recid"];

                String relationName = "Stt_rec_Relation";
                // createConstraints is false, so duplicate recid values in tbPh or detail rows
                // with no matching header do not throw.
                DataRelation relation = new DataRelation(relationName,
                    parentColumn, childColumn, false);

                DataSourceReport.Relations.Add(relation);

                string[] vView, vCt;
                if (M_LAN.Equals("V"))
                {
                    vView = CommandInfo["VBrowse1"].ToString().Trim().Split(new char[] { '|' });
                    vCt = CommandInfo["VBrowse2"].ToString().Trim().Split(new char[] { '|' });
                }
                else
                {
                    vView = CommandInfo["EBrowse1"].ToString().Trim().Split(new char[] { '|' });
                    vCt = CommandInfo["EBrowse2"].ToString().Trim().Split(new char[] { '|' });
                }
                // Each Browse column must hold at least two '|'-separated parts, or indexing
                // throws; the first part is used for the header grid layout here.
                maCotView = vView[0]; tenCotView = vView[1];
                // "recid" is the key column passed for linking the header grid and the detail
                // grid.
                oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, dtph.DefaultView, dtct.DefaultView, maCotView, tenCotView, "recid");
                oBrowse.F7 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")?CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "ELDELOR5_Brw";
                // ShowDialog blocks until the browse window closes, and the whole application then
                // shuts down.
                oBrowse.ShowDialog();
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public static void QueryData(Boolean isFirstLoad, object StartDate, object EndDate, string filter, int chi_cl_ck,int hien_hd_pxk ,string MaVT,int KindReport)
        {
            try
            {
                // The first load goes through CallGridVouchers, which creates cmd and oBrowse;
                // later loads reuse both.
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, chi_cl_ck, hien_hd_pxk, KindReport);
                    return;
                }

                string maCotView = string.Empty, tenCotView = string.Empty;
                string[] vView, vCt;
                if (M_LAN.Equals("V"))
                {
                    vView = CommandInfo["VBrowse1"].ToString().Trim().Split(new char[] { '|' });
                    vCt = CommandInfo["VBrowse2"].ToString().Trim().Split(new char[] { '|' });
                }
                else
                {
                    vView = CommandInfo["EBrowse1"].ToString().Trim().Split(new char[] { '|' });
                    vCt = CommandInfo["EBrowse2"].ToString().Trim().Split(new char[] { '|' });
                }
                maCotView = vView[0]; tenCotView = vView[1];
                DataSourceReport = new DataSet();
                // Only the values change here, because the parameter names and types come from
                // CallGridVouchers.
                cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@Condition"].Value = filter;
                cmd.Parameters["@Chi_cl_ck"].Value = chi_cl_ck;
                cmd.Parameters["@Hien_hd_pxk"].Value = hien_hd_pxk;
                DataSet sourceTable = Sql.ExcuteReader(cmd);
                var dtct = sourceTable.Tables[1];
                var dtph = sourceTable.Tables[0];

                sourceTable.Tables.Remove(dtct);
                sourceTable.Tables.Remove(dtph);
                dtph.TableName = "tbPh";
                dtct.TableName = "tbCt";
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dtph);
                DataSourceReport.Tables.Add(dtct);
                DataSourceReport.Tables.Add(dtInfo.Copy());
                DataColumn parentColumn;
                DataColumn childColumn;
                parentColumn = dtph.Columns["recid"];
                childColumn = dtct.Columns["recid"];

                String relationName = "Stt_rec_Relation";
                DataRelation relation = new DataRelation(relationName,
                    parentColumn, childColumn, false);

                DataSourceReport.Relations.Add(relation);
                // New DataTable objects replace the old ones, so both grids get rebuilt field
                // layouts and sum lists before their data sources are swapped.
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, maCotView, dtph);
                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse, maCotView);
                oBrowse.frmBrw.oBrowse.DataSource = dtph.DefaultView;
                

                oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                // The detail grid layout uses tenCotView, which is the second part of the Browse1
                // column.
                FieldLayout flct = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, tenCotView, dtct);
                oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(flct);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, tenCotView);
                oBrowse.frmBrw.oBrowseCt.DataSource = dtct.DefaultView;
                
                // Header summaries are cleared before UpdateSumaryFields runs, so they are rebuilt
                // for the new data.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            catch (Exception ex)
            {
                // Refresh errors are passed to ErrorLog, while first-load errors in
                // CallGridVouchers are shown in a message box.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Each refresh reads the filter form's current state, so changes made through Ctrl+L
            // apply on the next Ctrl+R.
            String filter = _frmLoc.GetFilter();
            int chi_cl_ck = 1;
            int hien_hd_pxk = 1;
            // A check box that is unchecked or null (IsChecked != true) sends 0; a checked box
            // sends 1.
            if (_frmLoc.ChkChi_cl_ck.IsChecked != true) chi_cl_ck = 0;
            if (_frmLoc.ckbHienPXK.IsChecked != true) hien_hd_pxk = 0;
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, chi_cl_ck, hien_hd_pxk, _frmLoc.txtMaVT.Text.Trim(),int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
        }
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The form was not closed before this point, only hidden, so its controls still hold
            // the last values.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            // Closing is cancelled and the form is hidden instead, so _frmLoc stays usable for
            // later Ctrl+R and Ctrl+L presses.
            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            });
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from the rep_file column of the command row.
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // tbPh in DataSourceReport is adjusted from the header grid before the preview, and
            // ResetFilter undoes this afterwards so later previews start from the same table.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            rpt.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbPh");
        }

    }
}
