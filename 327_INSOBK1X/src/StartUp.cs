/*
 * Drives a two-level report browser. Run loads the menu's command row and opens the filter form. A
 * first query through CallGridVouchers runs the configured stored procedure, splits its first two
 * result sets into a header table tbPh and a detail table tbCt linked on stt_rec, and shows them
 * in a FormBrowse2 window; when that window closes, the process exits. State is shared through
 * static fields: CommandInfo supplies procedure names, captions and the report file, oBrowse is
 * the window every handler works on, and hash, built from the query's dates and filter, is passed
 * to every INBK1X call. The RecordActivated handler reloads detail rows, CTRL_R reruns the query
 * into the existing grids, CTRL_L reopens the filter form, and F7 previews a report whose amount
 * columns are reset to zero.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using static LorlaNor.Browse;
using LorlaNor.SM.FormBrowse2;
using SmReport;
using JalroTra;
using static JalroTra.Sys;
using System;
using System.Data;
using System.Data.SqlClient;

namespace INSOBK1X
{
      class StartUp : StartupBase
    {
        /// <summary>
        /// Report source rebuilt by each query as tbPh, tbCt and a copy of TbInfo, with tbPh and
        /// tbCt related on stt_rec; F7 copies or reads from it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static string sqlTableView = "v_pobk1";
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";
        static SqlCommand cmd = new SqlCommand();
        public static string TableName = "ct70";
        /// <summary>
        /// Browse window created by CallGridVouchers; QueryData with isFirstLoad false and all grid
        /// handlers read it, so they need that first call to have run.
        /// </summary>
        static FormBrowse2 oBrowse;
        /// <summary>
        /// Command row for the current menu, read in Run; it supplies store_proc, VBrowse1/2,
        /// EBrowse1/2, bar, bar2 and rep_file.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Holds only the StartDate and EndDate columns; each report dataset gets its own copy.
        /// </summary>
        public static DataTable dtInfo;
        private static FormLoc _frmLoc;
        /// <summary>
        /// Overwritten by each query with the MD5 hash of its dates and filter, and passed to
        /// INBK1X;2, ;3 and ;4, tying those calls to the latest query.
        /// </summary>
        public static string hash = "123456";
        /// <summary>
        /// Selects which branch oBrowse_F7 uses to build the report dataset.
        /// </summary>
        public static bool isPool = false;
        public override void Run()
        {
            StartupBase.Namespace = "INSOBK1X";
            try
            {
               
                {
                    // If no command row is found for the menu, no form opens and Run simply
                    // returns.
                    CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                    dtInfo = new DataTable();
                    dtInfo.TableName = "TbInfo";
                    dtInfo.Columns.Add("StartDate");
                    dtInfo.Columns.Add("EndDate");


                    if (CommandInfo != null)
                    {
                        _frmLoc = new FormLoc ();
                        _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                        // Any language code other than "V" switches the title to the bar2 column.
                        if (StartupBase.M_LAN != "V") _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                        _frmLoc.ShowDialog();
                    }
                }
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        public static void CallGridVouchers(object StartDate, object EndDate, string filter,int KindReport,string MaVT)
        {
            try
            {
                // The text hashed is the start date, "->", the end date, ", " and the filter, so
                // two queries with the same three values yield the same hash.
                hash = Data.GetMd5Hash(string.Format("{0}->{1}, {2}", StartDate, EndDate, filter));

                string caption1 = "";
                string tableName1 = "";
                string caption2 = "";
                string tableName2 = "";

                // Only the first '|'-separated part of store_proc names the procedure that gets
                // run.
                var storeProc = CommandInfo["store_proc"].ToString().Split('|');
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + storeProc[0] + " @Hash,@StartDate, @EndDate, @Condition";
                cmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = (object)hash;
                // An empty date becomes an empty string; otherwise the value is cast to DateTime
                // and formatted as four-digit year, month and day with no separators. A null
                // StartDate throws in ToString, and a non-DateTime value throws in the cast; the
                // catch below reports either.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value =  (object)(string.IsNullOrEmpty(StartDate.ToString()) ? "": string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value =  (object)(string.IsNullOrEmpty(EndDate.ToString()) ? "": string.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;

                DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                
                DataTable tbPh = ds.Tables[0];
                DataTable tbCt = ds.Tables[1];
                // The tables are removed from ds because a DataTable can belong to only one
                // DataSet, and adding them to DataSourceReport while they are still in ds would
                // throw.
                ds.Tables.Remove(tbCt);
                ds.Tables.Remove(tbPh);
                tbPh.TableName = "tbPh";
                tbCt.TableName = "tbCt";
                
                // Expression columns computed by the DataTable from the trimmed code and name, so
                // they follow any change to ma_kh, ten_kh or ten_kh2.
                tbPh.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                tbPh.Columns.Add("KHInfo2", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh2)");
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(tbPh);
                DataSourceReport.Tables.Add(tbCt);
                DataSourceReport.Tables.Add(dtInfo.Copy());

                var keyColumns = new DataColumn[] { tbPh.Columns["stt_rec"] };
                var childColumns = new DataColumn[] { tbCt.Columns["stt_rec"] };
                string key = "Stt_rec_Relation";


                // Passing false creates no unique or foreign-key constraints, so duplicate stt_rec
                // values in tbPh or detail rows without a header do not throw.
                DataRelation dr = new DataRelation(key, keyColumns, childColumns, false);
                DataSourceReport.Relations.Add(dr);

                // Each setting is split on '|'. Part 0 names the header grid's layout and part 1
                // the detail grid's, so a value without a '|' throws IndexOutOfRangeException
                // here.
                string[] vbrowse1 = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                string[] vbrowse2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');

                if (StartupBase.M_LAN != "V")
                {
                    vbrowse1 = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    vbrowse2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');

                }

                caption1 = vbrowse1[0];
                tableName1 = vbrowse1[1];
                caption2 = vbrowse2[0];
                tableName2 = vbrowse2[1];
                tbPh.DefaultView.Sort = "stt";

                // KindReport 0 uses the first browse pair; any other value uses the second.
                if(KindReport==0)
                    oBrowse = new FormBrowse2(SysObj, tbPh.DefaultView, tbCt.DefaultView, caption1, tableName1, "stt_rec");
                else
                    oBrowse = new FormBrowse2(SysObj, tbPh.DefaultView, tbCt.DefaultView, caption2, tableName2, "stt_rec");

                oBrowse.F7 += new FormBrowse2.GridKeyUp_F7(oBrowse_F7);

                oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.PrepareExportExcel += OnPrepareExportExcel;
                oBrowse.RecordActivated += GrdBrowse_RecordActivated;
                

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    oBrowse.DataGrid.Loaded += DataGrid_Loaded;
                if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                tbCt.DefaultView.RowFilter = "";
                oBrowse.frmBrw.LanguageID = "INBK1XBrowse";
                // ShowDialog blocks until the browse window closes, and the process then ends, so
                // the browse window is the program's last window.
                oBrowse.ShowDialog();
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Before export, if a data record is active, the detail view is filtered to its stt_rec
        /// while INBK1X;2 is called with the hash and an empty key. The detail table is then
        /// replaced with that result, and the filter is cleared.
        /// </summary>
        static void OnPrepareExportExcel(object sender, EventArgs e)
        {
            string stt_rec = "123456";
            var activeRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            var tbCtChild =  (oBrowse.frmBrw.oBrowseCt.DataSource as DataView);
         
            if (activeRecord != null)
            {
                if (activeRecord == null || activeRecord.RecordType != RecordType.DataRecord)
                    return;
                var dataRow = activeRecord.DataItem as DataRowView;
                stt_rec = dataRow["stt_rec"].ToString();
                tbCtChild.RowFilter = "stt_rec = '" + stt_rec + "'";
            }
            
            
            var sqlCmd = new SqlCommand("EXEC [dbo].[INBK1X];2 @Hash, ''");
            sqlCmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
            
            DataSet ds = JalroTra.Sql.ExcuteReader(sqlCmd);
            
            // Clearing first makes the merge append every incoming row; MissingSchemaAction.Ignore
            // drops result columns the grid table does not have.
            tbCtChild.Table.Clear();
                
            tbCtChild.Table.Merge(ds.Tables[0],true,MissingSchemaAction.Ignore);
            // Marks the merged rows Unchanged so they are not reported as added rows.
            tbCtChild.Table.AcceptChanges();
            tbCtChild.RowFilter = "";
        }

        /// <summary>
        /// Reloads the detail grid for the activated header row by calling INBK1X;2 with the hash
        /// and that row's stt_rec. If e.Record is null, stt_rec keeps its initial literal. A record
        /// that is not a plain data record, such as a group or summary row, returns without
        /// reloading. Errors are logged instead of shown.
        /// </summary>
        private static void GrdBrowse_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            try
            {
                string stt_rec = "123456";
                if (e.Record != null)
                {
                    var activeRecord = e.Record as DataRecord;
                    if (activeRecord == null || activeRecord.RecordType != RecordType.DataRecord)
                        return;
                    var dataRow = activeRecord.DataItem as DataRowView;
                    stt_rec = dataRow["stt_rec"].ToString();
                }
                var tbCtChild = (oBrowse.frmBrw.oBrowseCt.DataSource as DataView);
                
                var sqlCmd = new SqlCommand("EXEC [dbo].[INBK1X];2 @Hash, @SttRec");
                sqlCmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                sqlCmd.Parameters.Add("@SttRec", SqlDbType.NVarChar).Value = stt_rec;
                DataSet ds = JalroTra.Sql.ExcuteReader(sqlCmd);

                tbCtChild.Table.Clear();

                tbCtChild.Table.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);
                tbCtChild.Table.AcceptChanges();
            
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        static void DataGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

            // Background priority defers the focus call until pending layout and render work has
            // run, so it reaches a grid that is already displayed.
            oBrowse.DataGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                oBrowse.DataGrid.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// With isFirstLoad true, this builds and shows the browse window through CallGridVouchers,
        /// which blocks. Otherwise it reruns the same procedure with new parameters and rebinds the
        /// existing window's grids, so oBrowse must already exist.
        /// </summary>
        public static void QueryData(bool isFirstLoad,object StartDate, object EndDate, string filter,string MaVT, int KindReport,string loai_pn)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, KindReport,MaVT);
                }
                else
                {
                    hash = Data.GetMd5Hash(string.Format("{0}->{1}, {2}", StartDate, EndDate, filter));
                    
                    var storeProc = CommandInfo["store_proc"].ToString().Split('|');
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + storeProc[0] + " @Hash, @StartDate, @EndDate, @Condition";
                    cmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = (object)(string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (object)(string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    DataSet ds = JalroTra.Sql.ExcuteReader(cmd);


                    DataTable tbPh = ds.Tables[0];
                    DataTable tbCt = ds.Tables[1];
                    // As in CallGridVouchers, the tables leave ds so they can be added to
                    // DataSourceReport.
                    ds.Tables.Remove(tbCt);
                    ds.Tables.Remove(tbPh);
                    DataSourceReport = new DataSet();
                    tbPh.TableName = "tbPh";
                    tbCt.TableName = "tbCt";
                    tbPh.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                    tbPh.Columns.Add("KHInfo2", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh2)");
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(tbPh);
                    DataSourceReport.Tables.Add(tbCt);
                    DataSourceReport.Tables.Add(dtInfo.Copy());

                    var keyColumns = tbPh.Columns["stt_rec"];
                    var childColumns = tbCt.Columns["stt_rec"];
                    string key = "Stt_rec_Relation";


                    DataRelation dr = new DataRelation(key, keyColumns, childColumns, false);
                    DataSourceReport.Relations.Add(dr);

                    string[] vbrowse1 = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    string[] vbrowse2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');
                    
                 
                    if (StartupBase.M_LAN != "V")
                    {
                        vbrowse1 = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                        vbrowse2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');

                    }

                    string caption1 = vbrowse1[0];
                    string tableName1 = vbrowse1[1];
                    string caption2 = vbrowse2[0];
                    string tableName2 = vbrowse2[1];
                    tbPh.DefaultView.Sort = "stt";

                    // Any KindReport other than 0 moves the second browse pair into
                    // caption1/tableName1, so the code below needs only one pair of names.
                    if (KindReport != 0)
                    {
                        caption1 = caption2;
                        tableName1 = tableName2;
                    }
                    // Old field layouts are cleared so the grid uses the layout built from the new
                    // table's columns.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    FieldLayout fl1 = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, caption1, tbPh);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl1);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse, caption1);
                    oBrowse.frmBrw.oBrowse.DataSource =  tbPh.DefaultView;


                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    FieldLayout fl2 = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, tableName1, tbCt);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fl2);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, tableName1);
                    oBrowse.frmBrw.oBrowseCt.DataSource = tbCt.DefaultView;

                    // Clears the header layout's summary definitions before UpdateSumaryFields
                    // rebuilds the summaries.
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
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reads the current values from the hidden filter form. int.Parse throws for a
            // report-kind value that is not an integer, and this happens before QueryData's try
            // block.
            var filter = _frmLoc.GetFilter();
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter,_frmLoc.txtMaVT.Text.Trim(), int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()),_frmLoc.txtDsManx.Text);
        }
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
                
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;;
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
                {
                    
                    _frmLoc.TxtStartDateTime.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            // Closing is cancelled and the form is hidden instead, so the same instance and its
            // field values stay available to the CTRL_R handler.
            _frmLoc.Closing += ((ss, ee) =>
            {

                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            });
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
           
            var rep = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            DataSet dtReport = new DataSet();
            // With isPool set, the report is built from the two result sets of INBK1X;3 plus a
            // copy of TbInfo. Otherwise a copy of DataSourceReport is used with its tbCt replaced
            // by INBK1X;4.
            if (isPool)
            {
                Wait.Show();
                
                // This local copy of TbInfo hides the static dtInfo field inside this branch.
                DataTable dtInfo = DataSourceReport.Tables["TbInfo"].Copy();
                var sqlCmd = new SqlCommand("EXEC [dbo].[INBK1X];3 @Hash");
                sqlCmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                DataSet ds = JalroTra.Sql.ExcuteReader(sqlCmd);
                // INBK1X;3 returns the header rows first and totals second; both are renamed and
                // removed from ds before being added to dtReport.
                ds.Tables[0].TableName = DataSourceReport.Tables["tbPh"].TableName;
                DataTable tbPh = ds.Tables[0];
                DataTable tbTotal = ds.Tables[1];
                ds.Tables.Remove(tbPh);
                ds.Tables.Remove(tbTotal);
                tbTotal.TableName = "tbTotal";
                dtReport.Tables.Add(tbPh);
                dtReport.Tables.Add(dtInfo);
                dtReport.Tables.Add(tbTotal);
                Wait.Close();
            }
            else
            {
                
                
                // dtReport is a copy of DataSourceReport, so removing tbCt and resetting the amount
                // columns below leaves the tbPh table the header grid is showing unchanged.
                dtReport = DataSourceReport.Copy();
                var sqlCmd = new SqlCommand("EXEC [dbo].[INBK1X];4 @Hash");
                sqlCmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                DataSet ds = JalroTra.Sql.ExcuteReader(sqlCmd);
                // The relation must be removed before tbCt, because a table that takes part in a
                // relation cannot be removed from its DataSet.
                dtReport.Relations.Remove("Stt_rec_Relation");
                if (dtReport.Tables.Contains("tbCt"))
                    dtReport.Tables.Remove("tbCt");
                DataTable tbCt = ds.Tables[0];
                tbCt.TableName = "tbCt";
                // tbCt still belongs to ds, so a copy is added to dtReport instead.
                DataTable dtTbCt = tbCt.Copy();
                dtReport.Tables.Add(dtTbCt);
                DataTable tbPh = dtReport.Tables["tbPh"];
                ResetField(tbPh);
                // The relation is rebuilt on the new detail table, again without constraints.
                var keyColumns = new DataColumn[] { tbPh.Columns["stt_rec"] };
                var childColumns = new DataColumn[] { dtTbCt.Columns["stt_rec"] };
                string key = "Stt_rec_Relation";


                DataRelation dr = new DataRelation(key, keyColumns, childColumns, false);
                dtReport.Relations.Add(dr);
            }
            rep._frm.Owner = oBrowse.frmBrw;
            // Every report table goes through ResetField, so any of the six amount columns reaches
            // the preview as zero.
            foreach (DataTable dataTable in dtReport.Tables)
            {
                ResetField(dataTable);

            }
            rep.Preview(dtReport);
        }

        /// <summary>
        /// For each of the six names present in the table, the column is dropped and re-added with
        /// the same type and a default of 0. The existing rows get that default, and the column
        /// moves to the end of the column order. For example, a table with columns stt_rec, tien
        /// and ma_kh, where tien holds 500, comes out as stt_rec, ma_kh, tien, with tien at 0 in
        /// every row.
        /// </summary>
        private static void ResetField(DataTable dataTable)
        {
            string[] touchModelListDefault = new string[]
            {
                "tien", "tien_nt", "gia", "gia_nt", "t_tien", "t_tien_nt"
            };
            foreach (string item in touchModelListDefault)
            {
                if (dataTable.Columns.Contains(item))
                {
                    Type type = dataTable.Columns[item].DataType;
                    dataTable.Columns.Remove(item);
                    DataColumn column1 = new DataColumn(item, type);
                    column1.DefaultValue = 0;
                    dataTable.Columns.Add(column1);

                }
            }
        }
    }

}
