/*
 * Runs a voucher listing report with master rows and their detail lines. Run sets up a one-row
 * date table, reads a pool flag and shows the FormLoc filter dialog. CallGridVouchers does the
 * first load: it executes the stored procedure named in the command settings, opens a FormBrowse2
 * with master and detail grids, and builds the report data set. QueryData(false, ...) reloads in
 * place by reusing the static command and browse window, so it needs CallGridVouchers to have run
 * first. The key and record handlers share the static hash, IsPool, DataSourceReport and oBrowse;
 * with pooling on, they fetch detail lines from ELDELOR1;2 by hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using JalroTra;
using SmReport;
using LorlaNor;
using static LorlaNor.Browse;
using LorlaNor.SM.FormBrowse2;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using System.ComponentModel;
using static JalroTra.Sys;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;




namespace INSOBK1
{
    class StartUp : StartupBase 
    {
        /// <summary>
        /// Holds one row with StartDate and EndDate, both set to today in Run; each load adds a
        /// copy of it as the TbInfo table of the report data.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Rebuilt on every load from copies of the master and detail tables plus TbInfo, linked on
        /// stt_rec; F7 previews it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static string pListVoucher = "HDA;HDX";
        public static string hash = "123456";
        /// <summary>
        /// Set in Run from the INSOBK1Pool setting. When true, detail lines are fetched from the
        /// server for each activated record instead of being filtered locally.
        /// </summary>
        public static bool IsPool = false;
        public static bool isgop_ct = false;
        public override void Run()
        {
            StartupBase.Namespace = "INSOBK1";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));

                // Both dates default to today's date with no time part.
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);

                var isPool = Sql.ExcuteScalar("SELECT TOP 1 status FROM ReportPoolSetting WHERE table_pool = 'INSOBK1Pool'");
                // Only a status that reads "1" after trimming enables pooling; null, an empty
                // value or any other text leaves it false.
                IsPool = (isPool != null && isPool.ToString().Trim() == "1");

                // With no command settings for the menu, no form is shown and Run returns without
                // a message.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    // The title comes from the Vietnamese caption "bar" when M_LAN is "V",
                    // otherwise from "bar2".
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()).ToString();
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Created only by CallGridVouchers. QueryData(false) and all the grid handlers dereference
        /// it.
        /// </summary>
        private static FormBrowse2 oBrowse;
        private static DataRow CommandInfo;
        /// <summary>
        /// Kept so Ctrl+R can read the current filter values and Ctrl+L can show the same form
        /// again.
        /// </summary>
        private static FormLoc _frmLoc;
        /// <summary>
        /// Built with all its parameters by CallGridVouchers. QueryData(false) only assigns values
        /// to those parameters by name, so it fails if that first load has not happened.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();

        public static void CallGridVouchers(object StartDate, object EndDate, string filter, string filteradv, int KieuLoc, int KindReport, string loai)
        {
            try
            {
                // The hash is built from the dates, both filters, KieuLoc and isgop_ct, so the
                // same inputs give the same hash. KindReport, loai and MaVT are not part of it.
                // ELDELOR1;2 later receives this same value to fetch the lines for the loaded result.
                hash = Sys.Data.GetMd5Hash(string.Format("{0}->{1}, {2}, {3}, {4}, {5}", StartDate, EndDate, filter, filteradv, KieuLoc, isgop_ct));
                string fields = "";
                string fixFields = "";
                string sumFields = "";
                string flSumFields = "";
                // The first '|'-separated part of store_proc is the procedure name placed in the
                // Exec text.
                string[] showField = CommandInfo["store_proc"].ToString().Split('|');

                cmd = new SqlCommand();

                // Parameters are passed by position, so this order must match the procedure's
                // parameter list.
                cmd.CommandText = "Exec " + showField[0] +
                                      "  @Hash, @StartDate , @EndDate , @Condition, @ConditionAdv, @pListVoucher, @KindFilter,@gop_ct";
                cmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                // An empty value is sent as an empty string, otherwise a DateTime is formatted as
                // an eight-digit yyyyMMdd string. A null value or a non-DateTime value throws, and
                // the catch below shows it in a message box.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@ConditionAdv", SqlDbType.NVarChar).Value = filteradv;
                cmd.Parameters.Add("@pListVoucher", SqlDbType.NVarChar).Value = pListVoucher;
                cmd.Parameters.Add("@KindFilter", SqlDbType.Int).Value = KieuLoc;
                cmd.Parameters.Add("@gop_ct", SqlDbType.Char).Value = isgop_ct ? "1" : "0";

                // The procedure must return the master rows first and the detail lines second;
                // with fewer than two result sets, Tables[1] throws.
                DataSet ds = Sql.ExcuteReader(cmd);
                DataTable dtCt = ds.Tables[1];
                DataTable dt = ds.Tables[0];

                // Detaches both tables from the returned set. The grids bind to these tables,
                // while the report uses the copies made below.
                ds.Tables.Remove(dtCt);
                ds.Tables.Remove(dt);

                dt.TableName = "tbMain";

                // Copies let the report's computed columns and relation live apart from the grid
                // tables.
                DataTable dtMasterReport = dt.Copy();
                DataTable dtGridReport = dtCt.Copy();
                dtMasterReport.TableName = "tbPh";
                // Expression column; for example, ma_kh " K01 " and ten_kh "Shop" give "K01 -
                // Shop". It throws if either column is missing from the result.
                dtMasterReport.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                dtGridReport.TableName = "tbCt";
                dtGridReport.Columns.Add("VTInfo", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");

                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dtMasterReport);
                DataSourceReport.Tables.Add(dtGridReport);
                DataSourceReport.Tables.Add(dtInfo.Copy());
               

                DataColumn masterColumn = dtMasterReport.Columns["stt_rec"];
                DataColumn detailColumn = dtGridReport.Columns["stt_rec"];
                string relationshipName = "Stt_rec_Relation";
                // Passing false creates no constraints, so detail lines without a master row or
                // repeated stt_rec values do not throw.
                DataRelation dataRelation = new DataRelation(relationshipName, masterColumn, detailColumn, false);
                DataSourceReport.Relations.Add(dataRelation);



                // Each setting holds two '|'-separated field lists, master first and detail
                // second. The Browse1 pair is the detail layout and the Browse2 pair the summary
                // layout. A value without '|' makes index 1 throw.
                string[] showFieldList;
                string[] fixedFields;
                if (StartupBase.M_LAN.Equals("V"))
                {
                    showFieldList = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    fixedFields = CommandInfo["VBrowse2"].ToString().Trim().Split('|');
                }
                else
                {
                    showFieldList = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    fixedFields = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                }
                fields = showFieldList[0];
                fixFields = showFieldList[1];
                sumFields = fixedFields[0];
                flSumFields = fixedFields[1];

                // KindReport 0 selects the detail layout; any other value selects the summary
                // layout.
                if (KindReport == 0)
                {
                    // Discount columns are hidden when the result is empty or every master t_ck is
                    // zero, null or DBNull (ToDec turns the last two into 0).
                    if (dt.Rows.Count == 0 || !dt.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                    {
                        fields = HideCk(fields);
                        fixFields = HideCk(fixFields);
                    }
                    oBrowse = new FormBrowse2(StartupBase.SysObj, dt.DefaultView, dtCt.DefaultView, fields, fixFields, "stt_rec");
                }
                else
                {
                    if (dt.Rows.Count == 0 || !dt.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                    {
                        sumFields = HideCk(sumFields);
                        flSumFields = HideCk(flSumFields);
                    }
                    oBrowse = new FormBrowse2(StartupBase.SysObj, dt.DefaultView, dtCt.DefaultView, sumFields, flSumFields, "stt_rec");
                }

                // In pool mode the detail table holds only the active record's lines, so the
                // detail view keeps no filter.
                if (IsPool) dtCt.DefaultView.RowFilter = "";

                // F7 previews the report, Ctrl+R reloads with the current filter values and Ctrl+L
                // shows the filter form again.
                oBrowse.F7 += new FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.PrepareExportExcel += new EventHandler(OnPrepareExportExcel);
                oBrowse.RecordActivated += new EventHandler<RecordActivatedEventArgs>(GrdBrowse_RecordActivated);

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()).ToString();
                oBrowse.frmBrw.LanguageID = "INSOBK1_1";
               
                // ShowDialog blocks until the browse window closes, and then the whole application
                // shuts down.
                oBrowse.ShowDialog();
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #region Events

        /// <summary>
        /// Runs before an Excel export and reloads all detail lines for the current hash, but only
        /// when the ELDELOR1Pool status is "1".
        /// </summary>
        static void OnPrepareExportExcel(object sender, EventArgs e)
        {
            // Export reloads lines only when the ELDELOR1Pool status is "1". This setting is read
            // separately from IsPool.
            var isPool = Sql.ExcuteScalar("SELECT status  FROM ReportPoolSetting WHERE table_pool = 'ELDELOR1Pool'");
            if (isPool == null || isPool.ToString().Trim() != "1") return;

            string stt_rec = "123456";
            DataRecord dr = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            DataView dv2 = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            // With an active record, the detail view is first filtered to its stt_rec. That filter
            // stays on the view after the reload below, so only that record's lines remain
            // visible.
            if (dr != null)
            {
                if (dr == null || dr.RecordType != RecordType.DataRecord) return;
                DataRowView drv = dr.DataItem as DataRowView;
                stt_rec = drv["stt_rec"].ToString();
                dv2.RowFilter = string.Format("stt_rec = '{0}'", stt_rec);
            }

            // Passes an empty record key, where row activation passes the record's stt_rec.
            SqlCommand cmdItems = new SqlCommand("EXEC [dbo].[ELDELOR1];2 @Hash, ''");
            cmdItems.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
            DataSet dsItems = Sql.ExcuteReader(cmdItems);
            
            // Clear, then Merge with preserveChanges true and MissingSchemaAction.Ignore, replaces
            // the rows while keeping the grid's columns; incoming columns the table lacks are
            // dropped. AcceptChanges then marks the merged rows unchanged.
            dv2.Table.Clear();
            dv2.Table.Merge(dsItems.Tables[0], true, MissingSchemaAction.Ignore);
            dv2.Table.AcceptChanges();

           
        }

      
        /// <summary>
        /// Keeps the detail grid in step with the master grid's active record.
        /// </summary>
        static void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                string stt_rec = "123456";
                // When no record is given, the default key stays in use.
                if (e.Record != null)
                {
                    DataRecord dr = e.Record as DataRecord;
                    // Group-by and other non-data records are ignored.
                    if (dr == null || dr.RecordType != RecordType.DataRecord) return;
                    DataRowView drv = dr.DataItem as DataRowView;
                    stt_rec = drv["stt_rec"].ToString();
                }

                var dv2 = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
                // Without pooling, the detail view is filtered locally; for example, stt_rec A01
                // gives the filter "stt_rec = 'A01'".
                if (!IsPool)
                {
                    dv2.RowFilter = string.Format("stt_rec = '{0}'", stt_rec);
                }
                else
                {
                    // In pool mode, only the active record's lines are fetched and they replace
                    // the detail table, so the filter is cleared afterward.
                    SqlCommand cmdItems = new SqlCommand("EXEC [dbo].[ELDELOR1];2 @Hash, @SttRec");
                    cmdItems.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                    cmdItems.Parameters.Add("@SttRec", SqlDbType.NVarChar).Value = stt_rec;
                    DataSet dsItems = Sql.ExcuteReader(cmdItems);

                    dv2.Table.Clear();
                    dv2.Table.Merge(dsItems.Tables[0], true, MissingSchemaAction.Ignore);
                    dv2.Table.AcceptChanges();
                    dv2.RowFilter = "";
                }

            }
            catch (Exception ex)
            {
                // Errors here are passed to the error log, not shown in a message box.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        /// <summary>
        /// Prefixes of the discount fields; HideCk matches them against entries written as
        /// "name:...".
        /// </summary>
        public static string[] ckFields = "t_ck;t_tien_sau_ck;tl_ck;ck;tien_sau_ck;tk_ck;t_ck_nt;t_tien_sau_ck_nt;ck_nt;tien_sau_ck_nt".Split(';');
        /// <summary>
        /// Appends ":IV" to every discount entry in a semicolon-separated field list. For example,
        /// "ma_kh:100;t_ck:80" becomes "ma_kh:100;t_ck:80:IV". An entry without a colon never
        /// matches, and "t_ck_nt:80" matches only the prefix t_ck_nt.
        /// </summary>
        private static string HideCk(string fields)
        {
            var allFields = fields.Split(';');
            fields = string.Join(";", allFields.Select(x =>
                {
                    if (ckFields.Any(a => x.StartsWith(a + ":"))) return x + ":IV";
                    return x;
                }).ToArray());
            return fields;
        }
        public static decimal ToDec(object value)
        {
            // Null and DBNull count as 0; any other value goes to Convert.ToDecimal, which throws
            // on text that is not numeric.
            if (value == null || value == DBNull.Value) return decimal.Zero;
            return Convert.ToDecimal(value);
        }
        /// <summary>
        /// A first load opens the browse window through CallGridVouchers; later loads refresh the
        /// window that is already open.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter, string filteradv, int KieuLoc, string MaVT, int KindReport, string loai)
        {
            try
            {
                if (isFirstLoad)
                    CallGridVouchers(StartDate, EndDate, filter, filteradv, KieuLoc, KindReport, loai);
                else
                {
                    // Uses the same format as CallGridVouchers, so equal inputs give the same hash
                    // that ELDELOR1;2 looks up.
                    hash = Sys.Data.GetMd5Hash(string.Format("{0}->{1}, {2}, {3}, {4}, {5}", StartDate, EndDate, filter, filteradv, KieuLoc, isgop_ct));
                    string fields = "";
                    string fixFields = "";
                    string sumFields = "";
                    string flSumFields = "";
                    string[] showFieldList;
                    string[] fixedFields;
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        showFieldList = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                        fixedFields = CommandInfo["VBrowse2"].ToString().Trim().Split('|');
                    }
                    else
                    {
                        showFieldList = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                        fixedFields = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                    }
                    fields = showFieldList[0];
                    fixFields = showFieldList[1];
                    sumFields = fixedFields[0];
                    flSumFields = fixedFields[1];
                    // The report data is rebuilt below in the same shape as on the first load.
                    DataSourceReport = new DataSet();
                    cmd.Parameters["@Hash"].Value = hash;
                    cmd.Parameters["@StartDate"].Value = (string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                    cmd.Parameters["@EndDate"].Value = (string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@ConditionAdv"].Value = filteradv;
                    cmd.Parameters["@pListVoucher"].Value = pListVoucher;
                    cmd.Parameters["@KindFilter"].Value = KieuLoc;
                    cmd.Parameters["@gop_ct"].Value = isgop_ct ? "1" : "0";

                    DataSet ds = Sql.ExcuteReader(cmd);
                    DataTable dtCt = ds.Tables[1];
                    DataTable dt = ds.Tables[0];

                    ds.Tables.Remove(dtCt);
                    ds.Tables.Remove(dt);

                    // Only this reload path renames the detail grid table.
                    dtCt.TableName = "tbDetail";
                    dt.TableName = "tbMain";


                    DataTable dtMasterReport = dt.Copy();
                    DataTable dtGridReport = dtCt.Copy();
                    dtMasterReport.TableName = "tbPh";
                    dtMasterReport.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                    dtGridReport.TableName = "tbCt";
                    dtGridReport.Columns.Add("VTInfo", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");

                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dtMasterReport);
                    DataSourceReport.Tables.Add(dtGridReport);
                    DataSourceReport.Tables.Add(dtInfo.Copy());


                    DataColumn masterColumn = dtMasterReport.Columns["stt_rec"];
                    DataColumn detailColumn = dtGridReport.Columns["stt_rec"];
                    string relationshipName = "Stt_rec_Relation";
                    DataRelation dataRelation = new DataRelation(relationshipName, masterColumn, detailColumn, false);
                    DataSourceReport.Relations.Add(dataRelation);

                    if (KindReport == 0)
                    {
                        if (dt.Rows.Count == 0 || !dt.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                        {
                            fields = HideCk(fields);
                            fixFields = HideCk(fixFields);
                        }
                    }
                    else
                    {
                        if (dt.Rows.Count == 0 || !dt.Rows.Cast<DataRow>().Any(x => ToDec(x["t_ck"]) != 0))
                        {
                            sumFields = HideCk(sumFields);
                            flSumFields = HideCk(flSumFields);
                        }
                    }
                    // After discount hiding, the summary lists replace the detail lists, so the
                    // layout code below uses a single pair of lists.
                    if (KindReport != 0)
                    {
                        fields = sumFields;
                        fixFields = flSumFields;
                    }
                    
                    // The master and detail layouts and totals are rebuilt from the chosen lists
                    // against the new tables before the data sources are swapped.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    var fl = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.frmBrw.oBrowse, fields, dt);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.frmBrw.oBrowse, fields);
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;

                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    var fl1 = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.frmBrw.oBrowseCt, fixFields, dtCt);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fl1);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.frmBrw.oBrowseCt, fixFields);
                    oBrowse.frmBrw.oBrowseCt.DataSource = dtCt.DefaultView;

                    // Old summaries are cleared so UpdateSumaryFields rebuilds them for the new
                    // layout; SetActiveRecord then runs on the refreshed grid.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Ctrl+R takes the current values from the filter form and reloads the grids in place.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string FilterText = _frmLoc.GetFilter();
            string Filter1 = "";
            // Builds arrStrFilter; its first entry, when present and not empty, becomes the
            // advanced filter, otherwise an empty string is sent.
            _frmLoc.GridSearch._GenerateSQLString();
            if (_frmLoc.GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(_frmLoc.GridSearch.arrStrFilter[0]))
                    Filter1 = _frmLoc.GridSearch.arrStrFilter[0];
            }
            // cbKieuLoc and cbMauBaoCao2 must hold integer values; otherwise the parse throws
            // here, outside any catch.
            QueryData(false,
                _frmLoc.TxtStartDateTime.Value,
                _frmLoc.TxtEndDateTime.Value, FilterText,
                Filter1,
                Convert.ToInt32(_frmLoc.cbKieuLoc.Value.ToString()),
                _frmLoc.txtMaVT.Text.Trim(), int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()), _frmLoc.txtLoaiPN.Text);
        }

        /// <summary>
        /// Ctrl+L shows the filter form again with isFirstLoad false, while the browse window stays
        /// open.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            // Closing is cancelled and the form only hidden, so _frmLoc stays usable for Ctrl+R.
            // Each Ctrl+L adds another handler that does the same thing.
            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler(
              (ss, ee) =>
              {
                  ee.Cancel = true;
                  _frmLoc.Visibility = Visibility.Hidden;
              }
              );
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            var dataSource = DataSourceReport;
            // In pool mode, a copy receives all lines for the hash, so the grid tables keep their
            // per-record contents.
            if (IsPool)
            {
                dataSource = DataSourceReport.Copy();
                Wait.Show();
                SqlCommand cmdItems = new SqlCommand("EXEC [dbo].[ELDELOR1];2 @Hash, ''");
                cmdItems.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                DataSet dsItems = Sql.ExcuteReader(cmdItems);

                dataSource.Tables["tbCt"].Clear();
                dataSource.Tables["tbCt"].Merge(dsItems.Tables[0], true, MissingSchemaAction.Ignore);
                Wait.Close();
            }

            // Previews the data set with the report file named in the rep_file setting.
            ReportManager rm = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            rm.Preview(dataSource);
        }
    }
}
