/*
 * Loads a voucher report from a stored procedure, shows its header and detail rows in a two-grid
 * browse window, and prints or exports them. Run reads the menu's command row into CommandInfo and
 * opens the filter form. CallGridVouchers runs the first query and builds the browse. QueryData
 * reruns the query into that same window. Every query stores an MD5 hash of its dates and filter
 * in the static hash field. The detail reload, export and print paths then pass that hash to
 * numbered procedures, so Run must come first and the browse must exist before any refresh.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using static LorlaNor.Browse;
using SmReport;
using JalroTra;
using static JalroTra.Sys;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Data.OleDb;


namespace INSOBK1N
{
    /// <summary>
    /// All state lives in static fields, so the filter form, the browse window and its key handlers
    /// all work on one shared report instance.
    /// </summary>
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the StartDate and EndDate columns built in Run; each query adds a copy of it to
        /// DataSourceReport as the info table.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Created by CallGridVouchers; QueryData, the key handlers and the record handlers all
        /// reach the grids through it, so they fail with a null reference if called first.
        /// </summary>
        static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        /// <summary>
        /// Holds tbPh, tbCt, the info table and the relation between them, and is replaced on every
        /// query; F7 hands it to the report.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        static SqlCommand cmd = new SqlCommand();
        public static DataRow CommandInfo;
        /// <summary>
        /// Replaced on every query by the MD5 of "start-&gt;end, filter", so later procedure calls
        /// receive the key of the latest query.
        /// </summary>
        public static string hash = "123456";

        /// <summary>
        /// When true, F7 reads the print data from procedure ;3 instead of reusing the browse
        /// tables.
        /// </summary>
        public static bool isPool = false;
        static FormLoc _frmLoc;
        //Start
        public override void Run()
        {
            StartupBase.Namespace = "INSOBK1N";

            try
            {
                DateTime timerNow1 = DateTime.Now;
                // CommandInfo supplies the procedure name, browse keys, titles and report file for
                // this menu; if it is null, no form is shown and nothing else runs.
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");

                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    // When M_LAN is anything other than "V", the "bar2" title replaces "bar"; the
                    // browse title and the browse keys follow the same rule.
                    if (M_LAN != "V") _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    DateTime timerNow2 = DateTime.Now;



                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Runs the procedure named in CommandInfo, builds the browse window over its first two
        /// result sets, and blocks in ShowDialog until that window closes.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string filter, int KindReport, string MaVT)
        {
            try
            {
                // Calls with the same dates and filter produce the same hash, because the hash
                // input is only those three values formatted as "{0}->{1}, {2}".
                hash = Data.GetMd5Hash(String.Format("{0}->{1}, {2}", StartDate, EndDate, filter));

                string KeyBrowse = "",
                       KeyBrowse_Ct = "",
                       FormBrowse_Key = "",
                       FormBrowse_Key_Ctu = "";

                // Only the text before the first '|' in "store_proc" is used, as the name of the
                // procedure.
                string[] Arr = CommandInfo["store_proc"].ToString().Split('|');
                cmd = new SqlCommand();


                cmd.CommandText = "Exec " + Arr[0] + "  @Hash, @StartDate, @EndDate, @Condition";
                cmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                // A null or empty date is sent as an empty string. Any other value must be a
                // DateTime, or the cast throws, and it is sent as eight digits in yyyyMMdd order.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(Convert.ToString(StartDate)) ? "" : string.Format("{0:yyyyMMdd}", ((DateTime)StartDate));
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(Convert.ToString(EndDate)) ? "" : string.Format("{0:yyyyMMdd}", ((DateTime)EndDate));

                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;

                var sqlDataSet = Sql.ExcuteReader(cmd);

                var dsPh = sqlDataSet.Tables[0];
                var dsCt = sqlDataSet.Tables[1];

                // A DataTable can belong to only one DataSet, so both tables are removed from the
                // returned set before they are added to DataSourceReport.
                sqlDataSet.Tables.Remove(dsCt);
                sqlDataSet.Tables.Remove(dsPh);

                dsPh.TableName = "tbPh";
                dsCt.TableName = "tbCt";

                // These are expression columns, recalculated from ma_kh and ten_kh or ten_kh2, so
                // they need no data from the procedure.
                dsPh.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                dsPh.Columns.Add("KHInfo2", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh2)");             

                DataSourceReport = new DataSet();

               

                DataSourceReport.Tables.Add(dsPh);
                DataSourceReport.Tables.Add(dsCt);
                DataSourceReport.Tables.Add(dtInfo.Copy());
                DataColumn column = dsPh.Columns["stt_rec"];
                DataColumn column2 = dsCt.Columns["stt_rec"];
                string relationName = "Stt_rec_Relation";

                // Passing false creates no constraints, so detail rows whose stt_rec has no header
                // row do not throw when the relation is added.
                DataRelation relation = new DataRelation(relationName, column, column2, false);
                DataSourceReport.Relations.Add(relation);


                // Each browse setting is split on '|'. Index 0 is the header grid key and index 1
                // is the detail grid key, so each setting needs at least two parts.
                string[] arr_VBrowse = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                string[] arr_VBrowse2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');

                if (M_LAN != "V")
                {
                    arr_VBrowse = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    arr_VBrowse2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                }


                KeyBrowse = arr_VBrowse[0];
                FormBrowse_Key = arr_VBrowse[1];

                KeyBrowse_Ct = arr_VBrowse2[0];
                FormBrowse_Key_Ctu = arr_VBrowse2[1];                


                // KindReport 0 selects the first pair of keys; any other value selects the second
                // pair.
                if (KindReport == 0)
                    oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(StartupBase.SysObj, dsPh.DefaultView, dsCt.DefaultView, KeyBrowse, FormBrowse_Key, "stt_rec");
                else
                    oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(StartupBase.SysObj, dsPh.DefaultView, dsCt.DefaultView, KeyBrowse_Ct, FormBrowse_Key_Ctu, "stt_rec");

                oBrowse.F7 += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse2.FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.PrepareExportExcel += OnPrepareExportExcel;

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                oBrowse.RecordActivated += GrdBrowse_RecordActivated;

                if (M_LAN != "V")
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                dsCt.DefaultView.RowFilter = "";
                oBrowse.frmBrw.LanguageID = "INBK1NBrowse";
                oBrowse.ShowDialog();

                // Closing the browse window ends the whole process, so code after ShowDialog in
                // callers never runs.
                Environment.Exit(0);
            }
            catch (Exception exp)
            {
                // Shows the inner exception's message when there is one, because it usually says
                // more than the wrapper.
                MessageBox.Show((exp.InnerException ?? exp).Message);
            }
        }

        /// <summary>
        /// Before an Excel export, reloads the detail grid from procedure ;2 with an empty record
        /// argument.
        /// </summary>
        private static void OnPrepareExportExcel(object sender, EventArgs e)
        {
            var sttRec = "123456";

            var row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            var view = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;

            // With no active record, the detail filter is left as it is. A non-data record, such
            // as a group row, cancels the reload. A data record filters the detail view to its
            // stt_rec.
            if (row != null)
            {
                if (row != null && row.RecordType == RecordType.DataRecord)
                {
                    var dataRowView = row.DataItem as DataRowView;
                    sttRec = dataRowView["stt_rec"].ToString();
                    view.RowFilter = string.Format("stt_rec = '{0}'", sttRec);
                }
                else
                    return;
            }

            var query = new SqlCommand("EXEC [dbo].[INBK1N];2 @Hash, ''");
            query.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
            var sqlDataSet = Sql.ExcuteReader(query);
            view.Table.Clear();
            // Merge with preserveChanges true and MissingSchemaAction.Ignore fills the cleared
            // table while dropping any result columns the grid table lacks. AcceptChanges then
            // marks the loaded rows as unchanged.
            view.Table.Merge(sqlDataSet.Tables[0], true, MissingSchemaAction.Ignore);
            view.Table.AcceptChanges();
        }

        /// <summary>
        /// When a header row becomes active, fetches only its detail rows from procedure ;2 and
        /// reloads the detail grid with them.
        /// </summary>
        private static void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                var sttRec = "123456";
                // A null record keeps the initial sttRec value. A non-data record, such as a group
                // row, returns without querying.
                if (e.Record != null)
                {
                    var row = e.Record as DataRecord;
                    if (row != null && row.RecordType == RecordType.DataRecord)
                    {
                        var dataRowView = row.DataItem as DataRowView;
                        sttRec = dataRowView["stt_rec"].ToString();
                    }
                    else
                        return;
                }

                var view = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
                var query = new SqlCommand("EXEC [dbo].[INBK1N];2 @Hash, @Stt_rec");
                query.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                query.Parameters.Add("@Stt_rec", SqlDbType.NVarChar).Value = sttRec;
                var sqlDataSet = Sql.ExcuteReader(query);
                view.Table.Clear();
                view.Table.Merge(sqlDataSet.Tables[0], true, MissingSchemaAction.Ignore);
                view.Table.AcceptChanges();              
                // The reloaded table holds only the details fetched for this record, so any row
                // filter left by an export is cleared.
                view.RowFilter = "";
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Refreshes an open browse with new dates and filter. On the first load it hands off to
        /// CallGridVouchers, which creates the window. Later calls rebuild the tables and grid
        /// layouts in the existing window.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter, string MaVT, int KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, KindReport, MaVT);
                    return;
                }

                hash = Data.GetMd5Hash(String.Format("{0}->{1}, {2}", StartDate, EndDate, filter));

                DataSourceReport.Clear();

                string[] Arr = CommandInfo["store_proc"].ToString().Split('|');
                cmd = new SqlCommand();


                cmd.CommandText = "Exec " + Arr[0] + " @Hash,  @StartDate, @EndDate, @Condition";
                                                                                
                cmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(Convert.ToString(StartDate)) ? "" : string.Format("{0:yyyyMMdd}", ((DateTime)StartDate));
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(Convert.ToString(EndDate)) ? "" : string.Format("{0:yyyyMMdd}", ((DateTime)EndDate));

                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;

                // The DataTableCollection name lookup falls back to a case-insensitive match, so
                // "tbInfo" finds the table named "TbInfo".
                DataTable dtbInfo = DataSourceReport.Tables["tbInfo"].Copy();
                DataSourceReport = new DataSet();

                var sqlDataSet = Sql.ExcuteReader(cmd);

                var dsPh = sqlDataSet.Tables[0];
                var dsCt = sqlDataSet.Tables[1];

                sqlDataSet.Tables.Remove(dsCt);
                sqlDataSet.Tables.Remove(dsPh);

                dsPh.TableName = "tbPh";
                dsCt.TableName = "tbCt";
                dsPh.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                dsPh.Columns.Add("KHInfo2", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh2)");



                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dsPh);
                DataSourceReport.Tables.Add(dsCt);
                DataSourceReport.Tables.Add(dtInfo.Copy());


                DataColumn column = dsPh.Columns["stt_rec"];
                DataColumn column2 = dsCt.Columns["stt_rec"];
                string relationName = "Stt_rec_Relation";

                DataRelation relation = new DataRelation(relationName, column, column2, false);
                DataSourceReport.Relations.Add(relation);

                string[] arr_VBrowse = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                string[] arr_VBrowse2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');

                if (M_LAN != "V")
                { 
                    arr_VBrowse = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    arr_VBrowse2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                }


                string KeyBrowse = "",
                       FormBrowse_Key = "";
                string KeyBrowse2 = "",
                       FormBrowse_Key2 = "";
                string KeyBrowse_Ct = "",
                       FormBrowse_Key_Ctu = "";
                string KeyBrowse_Ct2 = "",
                       FormBrowse_Key_Ctu2 = "";
                KeyBrowse = arr_VBrowse[0];
                FormBrowse_Key = arr_VBrowse[1];
                KeyBrowse2 = arr_VBrowse2[0];
                FormBrowse_Key2 = arr_VBrowse2[1];
                // The "_Ct" variables are copied from the same arrays, so the branch below picks
                // the first pair when KindReport is 0 and the second pair otherwise, whatever
                // M_LAN is.
                KeyBrowse_Ct = arr_VBrowse[0];
                FormBrowse_Key_Ctu = arr_VBrowse[1];
                KeyBrowse_Ct2 = arr_VBrowse2[0];
                FormBrowse_Key_Ctu2 = arr_VBrowse2[1];

                string key = "", key_ctu = "";
                if (M_LAN.Equals("V"))
                    if (KindReport == 0)
                    {
                        key = KeyBrowse;
                        key_ctu = FormBrowse_Key;
                    }
                    else
                    {
                        key = KeyBrowse2;
                        key_ctu = FormBrowse_Key2;
                    }
                else if (KindReport == 0)
                {
                    key = KeyBrowse_Ct;
                    key_ctu = FormBrowse_Key_Ctu;
                }
                else
                {
                    key = KeyBrowse_Ct2;
                    key_ctu = FormBrowse_Key_Ctu2;
                }

                // Layouts are cleared and rebuilt from the chosen keys before new data sources are
                // set, so the grids show the columns for the current KindReport.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout oFieldLayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, key, dsPh);
                oBrowse.DataGrid.FieldLayouts.Add(oFieldLayout);
                SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, key);


                oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                FieldLayout oFieldLayout2 = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.frmBrw.oBrowseCt as BasicGridView, key_ctu, dsCt);
                oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(oFieldLayout2);
                SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.frmBrw.oBrowseCt as BasicGridView, key_ctu);
                


                oBrowse.frmBrw.oBrowse.DataSource = dsPh.DefaultView;
                oBrowse.frmBrw.oBrowseCt.DataSource = dsCt.DefaultView;

                // Clearing the summary definitions before UpdateSumaryFields keeps totals from the
                // previous query from piling up with the new ones.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.frmBrw.oBrowseCt.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();

            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }  

        /// <summary>
        /// Ctrl+L shows the filter form again without closing the browse. Focus is moved to the
        /// start date at Background priority, after the form has become visible.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
          
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            SysFunc.GetControl(_frmLoc);
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.TxtStartDateTime.Focus();
            }), DispatcherPriority.Background);
            // The close is cancelled and the form is only hidden, so the same _frmLoc instance,
            // with its current values, is reused on the next Ctrl+L.
            _frmLoc.Closing += delegate (object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                SysFunc.SetControl(_frmLoc);
                _frmLoc.Visibility = Visibility.Hidden;
            };

        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();
            // The report type comes from the cbMauBaoCao2 value, which must parse as an integer.
            // The parse runs before QueryData is entered, so its try block does not cover a parse
            // failure.
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, _frmLoc.txtMaVT.Text.Trim(), int.Parse((_frmLoc.cbMauBaoCao2.Value).ToString()));
           
        }

        /// <summary>
        /// F7 builds a data set and previews it with the report file named in "rep_file".
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager report = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            DataSet dataSource = new DataSet();
            if (isPool)
            {
                Wait.Show();
                DataTable dtbMaster = DataSourceReport.Tables["TbInfo"].Copy();
                DataTable dtbPh;
                // Result set 0 takes the header table's name and result set 1 becomes tbTotal.
                // Both are removed from the returned set so they can join dataSource.
                var query = new SqlCommand("EXEC [dbo].[INBK1N];3 @Hash");
                query.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                DataSet ds = Sql.ExcuteReader(query);
                ds.Tables[0].TableName = DataSourceReport.Tables["tbPh"].TableName;
                dtbPh = ds.Tables[0];
                DataTable dtbTotal = ds.Tables[1];
                ds.Tables.Remove(dtbPh);
                ds.Tables.Remove(dtbTotal);
                dtbTotal.TableName = "tbTotal";
                dataSource.Tables.Add(dtbPh);
                dataSource.Tables.Add(dtbMaster);
                dataSource.Tables.Add(dtbTotal);
                Wait.Close();
            }
            else
            {
                // This branch changes DataSourceReport itself, not a copy, so the browse's report
                // tables change as well.
                dataSource = DataSourceReport;
                var query = new SqlCommand("EXEC [dbo].[INBK1N];4 @Hash");
                query.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                DataSet ds = Sql.ExcuteReader(query);
                // The relation is removed first because a table that takes part in a relation
                // cannot be removed from the collection.
                dataSource.Relations.Remove("Stt_rec_Relation");
                if (dataSource.Tables.Contains("tbCt"))
                    dataSource.Tables.Remove("tbCt");
                DataTable dtbCt = ds.Tables[0];
                dtbCt.TableName = "tbCt";
                var dtbCtu = dtbCt.Copy();
                dataSource.Tables.Add(dtbCtu);
                var dtbPh = dataSource.Tables["tbPh"];
                ResetField(dtbPh);
                DataColumn column = dtbPh.Columns["stt_rec"];
                DataColumn column2 = dtbCtu.Columns["stt_rec"];
                string relationName = "Stt_rec_Relation";

                DataRelation relation = new DataRelation(relationName, column, column2, false);
                dataSource.Relations.Add(relation);
            }

            // Making the browse the owner keeps the preview window tied to it.
            report._frm.Owner = oBrowse.frmBrw;

            foreach (DataTable dataTable in dataSource.Tables)
            {
                ResetField(dataTable);
            }

            report.Preview(dataSource);
        }

        /// <summary>
        /// Replaces each listed amount or price column that exists with a new column of the same
        /// type whose default is 0. Existing rows are filled with that default, so a "tien" value
        /// of 1500 becomes 0; missing columns are skipped.
        /// </summary>
        private static void ResetField(DataTable dataTable)
        {
            string[] fieldsToReset = new string[] { "tien", "tien_nt", "gia","gia_nt",
                        "t_tien","t_tien_nt"};
            foreach (var filedToReset in fieldsToReset)
            {
                if (dataTable.Columns.Contains(filedToReset))
                {
                    var oldType = dataTable.Columns[filedToReset].DataType;
                    dataTable.Columns.Remove(filedToReset);
                    DataColumn dataColumn =
                        new DataColumn(filedToReset, oldType);
                    dataColumn.DefaultValue = 0;
                    dataTable.Columns.Add(dataColumn);
                }
            }
        }

        /// <summary>
        /// Builds a semicolon-separated column list with no trailing separator. With M_LAN "V" and
        /// KindReport true, it gives
        /// "ngay_ct;Ma_ct0;so_ct;ma_kh;ten_kh;dien_giai;tk;tk_du;ps_no;ps_co;ma_vv;ma_phi;ten_tk;ten_tk_du;ma_ct;ma_dvcs".
        /// When KindReport is false, ps_no_nt and ps_co_nt replace ps_no and ps_co.
        /// </summary>
        public static string GetTableShow(bool KindReport)
        {
            string strTable = string.Empty;
            strTable = "ngay_ct;Ma_ct0;so_ct;ma_kh;";
            if (M_LAN.Equals("V"))
                strTable += "ten_kh;dien_giai;tk;tk_du;";
            else
                strTable += "ten_kh2;dien_giai;tk;tk_du;";

            if (KindReport)
                strTable += "ps_no;ps_co;ma_vv;ma_phi;";
            else
                strTable += "ps_no_nt;ps_co_nt;ma_vv;ma_phi;";

            if (M_LAN.Equals("V"))
                strTable += "ten_tk;ten_tk_du;ma_ct;ma_dvcs";
            else
                strTable += "ten_tk2;ten_tk2_du;ma_ct;ma_dvcs";
            return strTable;
        }
    }
}
