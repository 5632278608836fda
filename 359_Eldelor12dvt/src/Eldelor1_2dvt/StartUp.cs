/*
 * Runs a report command: it loads the menu's configuration, shows a filter dialog, and on query
 * executes the configured stored procedure to fill a master/detail browse of voucher headers and
 * lines. Header rows (result table 0) and detail rows (result table 1) go into DataSourceReport,
 * linked on stt_rec, and F7 previews that set. When the report pool setting is on, detail lines
 * are reloaded from procedure group 2 of Eldelor1_2dvt, keyed by an MD5 hash of the filter values,
 * so the hash from the last query must stay current. QueryData's refresh path reuses the command,
 * CommandInfo and browse form that CallGridVouchers creates, so CallGridVouchers must run first.
 */
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using static DalnoLio.Sys;
using SmErrorLib;
using LorlaNor;
using static LorlaNor.Browse;
using LorlaNor.SM.FormBrowse2;
using SmReport4;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace Eldelor1_2dvt
{
    /// <summary>
    /// Holds all state in static fields, shared by the query methods and the browse event handlers.
    /// </summary>
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// One-row table holding StartDate and EndDate, both set to today's date. Each query adds a
        /// copy of it to the report data set as a third table.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Master/detail browse form created by CallGridVouchers. QueryData's refresh path and
        /// every handler dereference it, so they assume it already exists.
        /// </summary>
        private static FormBrowse2 oBrowse;
        /// <summary>
        /// Menu row with the procedure name, the browse field specs (VBrowse1/2, EBrowse1/2), the
        /// titles and the report file.
        /// </summary>
        private static DataRow CommandInfo;
        private static FormLoc _frmLoc;

        /// <summary>
        /// Entry point. The dialog opens only when command info was found; otherwise Run returns
        /// without showing anything.
        /// </summary>
        public override void Run()
        {
            Namespace = "Eldelor1_2dvt";
            try
            {
                //Get Command info
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);

                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(new object[] { DateTime.Now.Date, DateTime.Now.Date });

                // Reads the pool flag once at startup. Only a trimmed "1" in status turns pooling
                // on; a missing row or any other value leaves IsPool false.
                var isPool = Sql.ExcuteScalar("SELECT TOP 1 status FROM ReportPoolSetting WHERE table_pool = 'ELDELOR12DVTPOOL'");
                IsPool = isPool != null && isPool.ToString().Trim() == "1";

                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    // Uses the "bar" caption when the language is "V" and "bar2" otherwise, after
                    // passing it through Cat_Dau.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static string pListVoucher = "HDA;HDX";
        /// <summary>
        /// Shared command. QueryData's refresh path only reassigns the values of parameters added
        /// here, so the parameter names in both places must match.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();

        public static DataSet DataSourceReport = new DataSet();

        /// <summary>
        /// Pool key for the procedure-group-2 calls. Each query replaces it, so later detail loads
        /// use the latest filter.
        /// </summary>
        public static string hash = "123456";
        public static bool IsPool = false;

        /// <summary>
        /// Discount columns hidden from the field lists when no header row has a nonzero t_ck.
        /// </summary>
        public static string[] ckFields = "t_ck;t_tien_sau_ck;tl_ck;ck;tien_sau_ck;tk_ck;t_ck_nt;t_tien_sau_ck_nt;ck_nt;tien_sau_ck_nt".Split(';');
        public static bool isgop_ct = false;
        /// <summary>
        /// First-load query: runs the procedure, builds the report data set and field lists, then
        /// shows the browse modally. When the browse closes, the whole application shuts down.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string filter, string filteradv, int KieuLoc, int KindReport, string loai)
        {
            try
            {
                // Create hash key for pool is difference by StartDate, EndDate, filter, filteradv, KieuLoc, isgop_ct
                hash = Data.GetMd5Hash($"2DVT:{StartDate}->{EndDate}, {filter}, {filteradv}, {KieuLoc}, {isgop_ct}");
                string vFieldNamePopup = "", vFieldWidthPopup = "", vFieldNamePopup2 = "", vFieldWidthPopup2 = "";

                //Get StoreProc Name to Query data
                string StoreName = CommandInfo["store_proc"].ToString().Split(new char[] { '|' })[0];
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + StoreName + "  @Hash, @StartDate , @EndDate , @Condition, @ConditionAdv, @pListVoucher, @KindFilter,@gop_ct";
                cmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                // An empty date string is sent as "". Otherwise the value is cast to DateTime and
                // formatted yyyyMMdd, an eight-digit string.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@ConditionAdv", SqlDbType.NVarChar).Value = filteradv;
                cmd.Parameters.Add("@pListVoucher", SqlDbType.NVarChar).Value = pListVoucher;
                cmd.Parameters.Add("@KindFilter", SqlDbType.Int).Value = KieuLoc;
                cmd.Parameters.Add("@gop_ct", SqlDbType.Char).Value = isgop_ct ? "1" : "0";

                // Expects at least two result tables, headers first and details second. A shorter
                // result throws, and the catch below shows the message.
                DataSet ds = Sql.ExcuteReader(cmd);

                DataTable dtCT = ds.Tables[1];
                DataTable dtPH = ds.Tables[0];

                // A DataTable can belong to only one DataSet, so both tables are detached before
                // being added to DataSourceReport.
                ds.Tables.Remove(dtCT);
                ds.Tables.Remove(dtPH);

                dtPH.TableName = "tbPh";
                dtCT.TableName = "tbCt";
                // Computed display columns joining trimmed code and name, for example "KH01 -
                // Name". They require ma_kh/ten_kh and ma_vt/ten_vt in the results.
                dtPH.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                dtCT.Columns.Add("VTInfo", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dtPH);
                DataSourceReport.Tables.Add(dtCT);
                DataSourceReport.Tables.Add(dtInfo.Copy());

                //-------------------------------------
                DataColumn dtmCT = dtPH.Columns["stt_rec"];
                DataColumn dtmCT1 = dtCT.Columns["stt_rec"];
                string strQHPHCT = "Stt_rec_Relation";
                // The final argument false creates no constraints, so detail rows whose stt_rec
                // has no header row do not make the relation throw.
                DataRelation dtrels = new DataRelation(strQHPHCT, dtmCT, dtmCT1, false);
                DataSourceReport.Relations.Add(dtrels);
                //-------------------------------------

                string[] FieldList;
                string[] FieldList2;
                if (M_LAN.Equals("V"))
                {
                    // Each setting is split on '|'. Segment 0 is given as the header field list
                    // and segment 1 as the detail one. A setting without a '|' makes index 1
                    // throw.
                    FieldList = CommandInfo["VBrowse1"].ToString().Trim().Split(new Char[] { '|' });
                    FieldList2 = CommandInfo["VBrowse2"].ToString().Trim().Split(new Char[] { '|' });
                }
                else
                {
                    FieldList = CommandInfo["EBrowse1"].ToString().Trim().Split(new Char[] { '|' });
                    FieldList2 = CommandInfo["EBrowse2"].ToString().Trim().Split(new Char[] { '|' });
                }
                vFieldNamePopup = FieldList[0];
                vFieldWidthPopup = FieldList[1];
                vFieldNamePopup2 = FieldList2[0];
                vFieldWidthPopup2 = FieldList2[1];
                // KindReport 0 selects the Browse1 field specs; any other value selects Browse2.
                if (KindReport == 0) // Chi tiết
                {
                    // An empty header table also counts as having no discount, so the discount
                    // columns are dropped.
                    if (dtPH.Rows.Count == 0 || !dtPH.Rows.Cast<DataRow>().Any(x => x["t_ck"].ToDec() != 0))
                    {
                        vFieldNamePopup = BrowseHelper.RemoveFields(vFieldNamePopup, ckFields);
                        vFieldWidthPopup = BrowseHelper.RemoveFields(vFieldWidthPopup, ckFields);
                    }

                    oBrowse = new FormBrowse2(dtPH.DefaultView, dtCT.DefaultView, vFieldNamePopup, vFieldWidthPopup, "stt_rec");
                }
                else // Tổng hợp
                {
                    if (dtPH.Rows.Count == 0 || !dtPH.Rows.Cast<DataRow>().Any(x => x["t_ck"].ToDec() != 0))
                    {
                        vFieldNamePopup2 = BrowseHelper.RemoveFields(vFieldNamePopup2, ckFields);
                        vFieldWidthPopup2 = BrowseHelper.RemoveFields(vFieldWidthPopup2, ckFields);
                    }
                    oBrowse = new FormBrowse2(dtPH.DefaultView, dtCT.DefaultView, vFieldNamePopup2, vFieldWidthPopup2, "stt_rec");
                }

                // In pool mode the detail view starts with no row filter, because
                // GrdBrowse_RecordActivated loads only the active header's lines into the table.
                if (IsPool) dtCT.DefaultView.RowFilter = "";
                #region[event]
                oBrowse.F7 += new FormBrowse2.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.PrepareExportExcel += OnPrepareExportExcel;
                oBrowse.RecordActivated += GrdBrowse_RecordActivated;
                #endregion

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "Eldelor1_2dvtBrw";
                oBrowse.ShowDialog();
                // Reached only after the modal browse closes.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Before an Excel export in pool mode, replaces the detail table with every pooled line
        /// for the current hash. The pool setting is read again here rather than taken from IsPool.
        /// </summary>
        private static void OnPrepareExportExcel(object sender, EventArgs e)
        {
            var isPool = Sql.ExcuteScalar("SELECT status  FROM ReportPoolSetting WHERE table_pool = 'ELDELOR12DVTPOOL'");
            if (isPool == null || isPool.ToString().Trim() != "1") return;
            var stt_rec = "123456";
            var record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            var dv = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;

            if (record != null)
            {
                if (record == null || record.RecordType != RecordType.DataRecord) return;
                DataRowView drv = record.DataItem as DataRowView;
                stt_rec = drv["stt_rec"].ToString();
                // Narrows the detail view to the active header, so the export shows that header's
                // lines out of the full set merged below.
                dv.RowFilter = $"stt_rec = '{stt_rec}'";
            }

            // An empty second argument asks the pool procedure for the lines of the current hash
            // without naming one stt_rec.
            var poolCmd = new SqlCommand("EXEC [dbo].[Eldelor1_2dvt];2 @Hash, ''");
            poolCmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
            var ds = Sql.ExcuteReader(poolCmd);

            dv.Table.Clear();
            // Merges with preserveChanges true and ignores extra columns, so the detail grid's
            // schema stays unchanged. AcceptChanges then marks the loaded rows as unchanged.
            dv.Table.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);
            dv.Table.AcceptChanges();
        }

        /// <summary>
        /// Keeps the detail grid in step with the active header row. Errors are logged instead of
        /// shown.
        /// </summary>
        private static void GrdBrowse_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            try
            {
                var stt_rec = "123456";
                if (e.Record != null)
                {
                    DataRecord record = e.Record as DataRecord;
                    // Activating a record that is not a plain data record (a group-by row, for
                    // example) leaves the detail grid as it is.
                    if (record == null || record.RecordType != RecordType.DataRecord) return;
                    DataRowView drv = record.DataItem as DataRowView;
                    stt_rec = drv["stt_rec"].ToString();
                }

                var dv = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
                // Without pooling, every detail row is already loaded, so filtering the view by
                // stt_rec is enough.
                if (!IsPool)
                {
                    dv.RowFilter = $"stt_rec = '{stt_rec}'";
                    return;
                }

                // In pool mode, only the active header's lines are fetched. The table is then
                // replaced and the filter cleared, because the table now holds just those lines.
                var poolCmd = new SqlCommand("EXEC [dbo].[Eldelor1_2dvt];2 @Hash, @SttRec");
                poolCmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                poolCmd.Parameters.Add("@SttRec", SqlDbType.NVarChar).Value = stt_rec;
                var ds = Sql.ExcuteReader(poolCmd);
                dv.Table.Clear();
                dv.Table.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);
                dv.Table.AcceptChanges();
                dv.RowFilter = "";
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Refresh path used after the first load. It re-runs the shared command and rebuilds the
        /// layouts of the grids already on screen, without creating a new browse form.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter, string filteradv, int KieuLoc, string MaVT, int KindReport, string loai)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, filteradv, KieuLoc, KindReport, loai);
                }
                else
                {
                    string vFieldNamePopup = "", vFieldWidthPopup = "", vFieldNamePopup2 = "", vFieldWidthPopup2 = "";
                    hash = Data.GetMd5Hash($"2DVT:{StartDate}->{EndDate}, {filter}, {filteradv}, {KieuLoc}, {isgop_ct}");
                    DataSourceReport = new DataSet();
                    string[] FieldList;
                    string[] FieldList2;
                    if (M_LAN.Equals("V"))
                    {
                        FieldList = CommandInfo["VBrowse1"].ToString().Trim().Split(new Char[] { '|' });
                        FieldList2 = CommandInfo["VBrowse2"].ToString().Trim().Split(new Char[] { '|' });
                    }
                    else
                    {
                        FieldList = CommandInfo["EBrowse1"].ToString().Trim().Split(new Char[] { '|' });
                        FieldList2 = CommandInfo["EBrowse2"].ToString().Trim().Split(new Char[] { '|' });
                    }
                    vFieldNamePopup = FieldList[0];
                    vFieldWidthPopup = FieldList[1];
                    vFieldNamePopup2 = FieldList2[0];
                    vFieldWidthPopup2 = FieldList2[1];

                    // Overwrites values on the command CallGridVouchers built. If that method
                    // never ran, these parameter lookups fail and the error is logged.
                    cmd.Parameters["@Hash"].Value = hash;
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@ConditionAdv"].Value = filteradv;
                    cmd.Parameters["@pListVoucher"].Value = pListVoucher;
                    cmd.Parameters["@KindFilter"].Value = KieuLoc;
                    cmd.Parameters["@gop_ct"].Value = isgop_ct ? "1" : "0";
                    DataSet ds = Sql.ExcuteReader(cmd);

                    DataTable dtCT = ds.Tables[1];
                    DataTable dtPH = ds.Tables[0];
                    ds.Tables.Remove(dtCT);
                    ds.Tables.Remove(dtPH);
                    dtPH.TableName = "tbPh";
                    dtCT.TableName = "tbCt";
                    dtPH.Columns.Add("KHInfo", typeof(string), "TRIM(ma_kh)+' - '+ TRIM(ten_kh)");
                    dtCT.Columns.Add("VTInfo", typeof(string), "TRIM(ma_vt)+' - '+ TRIM(ten_vt)");
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dtPH);
                    DataSourceReport.Tables.Add(dtCT);
                    DataSourceReport.Tables.Add(dtInfo.Copy());

                    //-------------------------------------
                    DataColumn dtmCT = dtPH.Columns["stt_rec"];
                    DataColumn dtmCT1 = dtCT.Columns["stt_rec"];
                    string strQHPHCT = "Stt_rec_Relation";
                    DataRelation dtrels = new DataRelation(strQHPHCT, dtmCT, dtmCT1, false);
                    DataSourceReport.Relations.Add(dtrels);

                    if (KindReport == 0) // Chi tiết
                    {
                        if (dtPH.Rows.Count == 0 || !dtPH.Rows.Cast<DataRow>().Any(x => x["t_ck"].ToDec() != 0))
                        {
                            vFieldNamePopup = BrowseHelper.RemoveFields(vFieldNamePopup, ckFields);
                            vFieldWidthPopup = BrowseHelper.RemoveFields(vFieldWidthPopup, ckFields);
                        }
                    }
                    else // Tổng hợp
                    {
                        if (dtPH.Rows.Count == 0 || !dtPH.Rows.Cast<DataRow>().Any(x => x["t_ck"].ToDec() != 0))
                        {
                            vFieldNamePopup2 = BrowseHelper.RemoveFields(vFieldNamePopup2, ckFields);
                            vFieldWidthPopup2 = BrowseHelper.RemoveFields(vFieldWidthPopup2, ckFields);
                        }
                    }

                    // When KindReport is not 0, the Browse2 specs replace the Browse1 specs, so
                    // the single layout code below serves both report kinds.
                    if (KindReport != 0)
                    {
                        vFieldNamePopup = vFieldNamePopup2;
                        vFieldWidthPopup = vFieldWidthPopup2;
                    }

                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    FieldLayout FieldLayout = SysFunc.CreateFieldLayout(oBrowse.frmBrw.oBrowse, vFieldNamePopup, dtPH);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(FieldLayout);
                    SysFunc.CreateSumFieldList(oBrowse.frmBrw.oBrowse, vFieldNamePopup);
                    oBrowse.frmBrw.oBrowse.DataSource = dtPH.DefaultView;
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    // The second '|' segment serves as the field list for the detail grid's layout
                    // and sums.
                    FieldLayout FieldLayout1 = SysFunc.CreateFieldLayout(oBrowse.frmBrw.oBrowseCt, vFieldWidthPopup, dtCT);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(FieldLayout1);
                    SysFunc.CreateSumFieldList(oBrowse.frmBrw.oBrowseCt, vFieldWidthPopup);
                    oBrowse.frmBrw.oBrowseCt.DataSource = dtCT.DefaultView;
                    // Clears the header grid's summaries before UpdateSumaryFields recomputes them
                    // for the new data.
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
        #region[event]

        /// <summary>
        /// Ctrl+R re-runs the query with the values currently held in the hidden filter form.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();
            string filteradv = "";

            // The advanced filter is built by _GenerateSQLString, so it must run before
            // arrStrFilter is read. A null or empty first entry leaves the advanced filter "".
            _frmLoc.GridSearch._GenerateSQLString();
            if (_frmLoc.GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(_frmLoc.GridSearch.arrStrFilter[0]))
                    filteradv = _frmLoc.GridSearch.arrStrFilter[0];
            }

            // The filter type and report template combo values are parsed to int, so a non-numeric
            // value throws from this handler.
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, filteradv, Convert.ToInt32(_frmLoc.cbKieuLoc.Value.ToString()), _frmLoc.txtMaVT.Text.Trim(), int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()), _frmLoc.txtLoaiPN.Text);
        }

        /// <summary>
        /// Ctrl+L shows the filter form again. It sets isFirstLoad to false on the form before
        /// showing it.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            // Cancelling Closing and hiding the form keeps the same instance alive for later
            // Ctrl+R and Ctrl+L use.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// F7 previews the report on a copy of DataSourceReport, so loading pooled lines does not
        /// change the grids' tables.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            DataSet ds = DataSourceReport.Copy();
            if (IsPool)
            {
                Wait.Show();
                try
                {
                    // Loads all pooled lines for the current hash into the copy's tbCt. If the
                    // load fails, the error is logged and no preview opens, and Wait still closes
                    // in the finally block.
                    var poolCmd = new SqlCommand("EXEC [dbo].[Eldelor1_2dvt];2 @Hash, ''");
                    poolCmd.Parameters.Add("@Hash", SqlDbType.NVarChar).Value = hash;
                    var ds2 = Sql.ExcuteReader(poolCmd);
                    ds.Tables["tbCt"].Clear();
                    ds.Tables["tbCt"].Merge(ds2.Tables[0], true, MissingSchemaAction.Ignore);
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                    return;
                }
                finally
                {
                    Wait.Close();
                }
            }
            // The report file name comes from the menu's rep_file. It is previewed with tbPh,
            // tbCt, TbInfo and the stt_rec relation.
            ReportManager rep = new ReportManager(CommandInfo["rep_file"].ToString());
            rep.Preview(ds);
        }
        #endregion
    }
}
