/*
 * Runs a voucher listing with a filter dialog, a master-detail browse window and a printable
 * report, all sharing static state. Run reads the command row for the menu, lets the row named in
 * its menu_copy column supply the browse column strings, and shows FormLoc modally. QueryData is
 * the query entry point. On a first load it hands off to CallGridVouchers, which runs the stored
 * procedure, builds DataSourceReport and opens the browse window. Later calls refill that open
 * window in place. The window's CTRL_L, CTRL_R and F7 events reopen the filter, rerun the query
 * and preview the report. Run must execute first, because CommandInfo and _frmLoc are only
 * assigned there.
 */
using System;
using System.Windows;
using System.Data;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse2;
using System.Diagnostics;
using SmReport4;
using System.Windows.Threading;
using SmErrorLib;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;

namespace POBKTK1
{
    class StartUp : DalnoLio.StartupBase
    {

        /// <summary>
        /// Schema for the TbInfo table, with ngay_ct1 and ngay_ct2 columns. A copy of it is added
        /// to every DataSourceReport.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Holds tbPh, tbCt and TbInfo linked by Stt_rec_Relation, and is what F7 previews. Each
        /// query replaces its contents.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Assigned only in CallGridVouchers. QueryData's refresh path and the event handlers
        /// assume it already exists.
        /// </summary>
        private static LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        /// <summary>
        /// The menu's command row. Run may overwrite its four browse columns with values from the
        /// menu_copy row.
        /// </summary>
        private static DataRow CommandInfo;
        private static SqlCommand cmd1 = new SqlCommand();
        private static SqlCommand cmd = new SqlCommand();

        public static DateTime M_ngay_ct0;
        public static string M_MA_NT0;
        public static string Ma_ct_list = "";

        /// <summary>
        /// Created in Run and kept for the whole session. The handlers read its controls and reuse
        /// it instead of creating a new one.
        /// </summary>
        static FormLoc _frmLoc = null;
        public override void Run()
        {
            DalnoLio.StartupBase.Namespace = "POBKTK1";
            try
            {             
                // These reads come before the null check below, so a failure here is reported by
                // the catch even when there is no command row.
                M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("ngay_ct1");
                dtInfo.Columns.Add("ngay_ct2");

                // Without a command row there is nothing to configure, so Run returns quietly
                // without showing the filter dialog.
                if (CommandInfo == null) return;

                // If the row named by menu_copy is found, its browse column strings replace this
                // menu's own. Otherwise the menu keeps its own.
                DataRow dr = LorlaNor.SysFunc.GetCommandInfo(SysObj, CommandInfo["menu_copy"].ToString().Trim());

                if (dr != null)
                {
                    CommandInfo["vbrowse1"] = dr["vbrowse1"];
                    CommandInfo["vbrowse2"] = dr["vbrowse2"];
                    CommandInfo["ebrowse1"] = dr["ebrowse1"];
                    CommandInfo["ebrowse2"] = dr["ebrowse2"];
                }
                Ma_ct_list = CommandInfo["parameter"].ToString();


                _frmLoc = new FormLoc();

                // The title comes from bar, or from bar2 whenever M_LAN is not "V". The same rule
                // picks EBrowse over VBrowse later on.
                _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (M_LAN != "V") _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // This call is modal, so Run does not return until the filter dialog closes.
                _frmLoc.ShowDialog();

            }

            catch (Exception aa)
            {
                MessageBox.Show(aa.Message);
            }

        }


        public static void CallGridVouchers(DateTime ngay_ct1, DateTime ngay_ct2, string tk_no, string tk_co, string filter)
        {

            try
            {
                cmd = new SqlCommand();
                // The procedure name is read from the command row. The five arguments are
                // positional, so their order here must match the procedure's parameter order.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString() + " @ngay_ct1, @ngay_ct2, @Tk_no, @Tk_co, @Advance";
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = ngay_ct1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = ngay_ct2;
                // A trailing % is appended, so "331" is sent as "331%" and an empty account as
                // "%".
                cmd.Parameters.Add("@Tk_no", SqlDbType.NVarChar).Value = tk_no + "%";
                cmd.Parameters.Add("@Tk_co", SqlDbType.NVarChar).Value = tk_co + "%";
                cmd.Parameters.Add("@Advance", SqlDbType.NVarChar).Value = filter;

                DataSet ds = SysObj.ExcuteReader(cmd);
                // The procedure must return at least two result sets: vouchers first, then
                // details. Otherwise the indexer throws, and the catch below shows the message.
                var tableVoucher = ds.Tables[0];
                tableVoucher.TableName = "tbPh";

                var tableDetail = ds.Tables[1];
                tableDetail.TableName = "tbCt";

                DataSourceReport = new DataSet();
                // The report gets independent copies. The browse window below binds to the
                // original tables' views, so edits in one do not reach the other.
                DataSourceReport.Tables.Add(tableVoucher.Copy());
                DataSourceReport.Tables.Add(tableDetail.Copy());
                DataSourceReport.Tables.Add(dtInfo.Copy());

                DataColumn parent = DataSourceReport.Tables[0].Columns["stt_rec"];
                DataColumn child = DataSourceReport.Tables[1].Columns["stt_rec"];

                System.String relationName;
                relationName = "Stt_rec_Relation";

                DataRelation relation;
                // With createConstraints false, no unique key is required on the master stt_rec
                // column. Detail rows without a matching parent are also allowed.
                relation = new DataRelation(relationName, parent, child, false);
                DataSourceReport.Relations.Add(relation);



                // Each browse string has the form sortKey|columns. "A|B" gives sort key "A" and
                // column list "B". A string with no '|' makes index 1 throw.
                var lstColV = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                var lstColV2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');

                if (M_LAN != "V")
                {
                    lstColV = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    lstColV2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                }
                var sortKey = lstColV[0];
                var lstCol = lstColV[1];

                var filterData = ((ValueEditor)_frmLoc.cbMauBaoCao2).Value;
                // A report-template value of "1" switches the layout to the second browse string
                // pair.
                if (filterData.ToString() == "1")
                {
                    sortKey = lstColV2[0];
                    lstCol = lstColV2[1];
                }


                // Master and detail are linked on stt_rec. The window's hotkey events are wired to
                // the handlers below before it is shown.
                oBrowse = new FormBrowse2(SysObj, tableVoucher.DefaultView, tableDetail.DefaultView, sortKey, lstCol, "stt_rec");
                oBrowse.F7 += oBrowse_F7;
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;



                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                oBrowse.DataGrid.Loaded += DataGrid_Loaded;

                if (M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "POBKTK1Browse";
                oBrowse.ShowDialog();

                // The browse dialog is modal, so this runs only after it closes. A standalone
                // process exits here, while under the ZalnoVel host the application is left
                // running.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }

            catch (Exception aa)
            {
                // The inner exception's message is preferred, because it usually carries the
                // database error text.
                MessageBox.Show((aa.InnerException ?? aa).Message);
            }
        }

        private static void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Queuing at Background priority lets pending layout and render work finish before
            // focus is set. Focusing inside Loaded directly could come too early.
            oBrowse.DataGrid.Dispatcher.BeginInvoke((Action)(() =>
            {
                oBrowse.DataGrid.Focus();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// A first load builds and shows a new browse window. Any later call reruns the same
        /// procedure and rebinds the grids of the window that is already open.
        /// </summary>
        public static void QueryData(bool isFirstLoad, DateTime ngay_ct1, DateTime ngay_ct2, string tk_no, string tk_co, string filter)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(ngay_ct1, ngay_ct2, tk_no, tk_co, filter);
                }
                else
                {
                    var lstColV = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    var lstColV2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|');

                    if (M_LAN != "V")
                    {
                        lstColV = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                        lstColV2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|');
                    }

                    var sortKey = lstColV[0];
                    var lstCol = lstColV[1];

                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString() + " @ngay_ct1, @ngay_ct2, @Tk_no, @Tk_co, @Advance";
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = ngay_ct1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = ngay_ct2;
                    cmd.Parameters.Add("@Tk_no", SqlDbType.NVarChar).Value = tk_no + "%";
                    cmd.Parameters.Add("@Tk_co", SqlDbType.NVarChar).Value = tk_co + "%";
                    cmd.Parameters.Add("@Advance", SqlDbType.NVarChar).Value = filter;



                    var ds1 = SysObj.ExcuteReader(cmd);

                    // For template "1", when the browse hides the base currency, base-currency
                    // rows are cleaned before the tables are copied below, so the copies carry the
                    // cleared values.
                    var filterData = ((ValueEditor)_frmLoc.cbMauBaoCao2).Value;
                    if (filterData.ToString() == "1")
                    {
                        sortKey = lstColV2[0];
                        lstCol = lstColV2[1];

                        if (!oBrowse.VisibleMaNt0)
                        {
                            UpdateVisibleMaNt0(ds1.Tables[0]);
                            UpdateVisibleMaNt0(ds1.Tables[1]);
                        }
                    }


                    var tableVoucher = ds1.Tables[0].Copy();
                    tableVoucher.TableName = "tbPh";

                    var tableDetail = ds1.Tables[1].Copy();
                    tableDetail.TableName = "tbCt";

                    // Cloning keeps the TbInfo schema but no rows. One row is then added from the
                    // dialog's current date texts.
                    var dtInfo1 = DataSourceReport.Tables["TbInfo"].Clone();
                    dtInfo1.TableName = "TbInfo";
                    dtInfo1.Rows.Add(new object[] { _frmLoc.txtNgay_ct1.Text, _frmLoc.txtNgay_ct2.Text });

                    // Relations are cleared first, because a table that still takes part in a
                    // relation cannot be removed from the DataSet.
                    DataSourceReport.Relations.Clear();
                    DataSourceReport.Tables.Clear();
                    DataSourceReport.Tables.Add(tableVoucher);
                    DataSourceReport.Tables.Add(tableDetail);
                    DataSourceReport.Tables.Add(dtInfo1);

                    DataColumn parent = DataSourceReport.Tables[0].Columns["stt_rec"];
                    DataColumn child = DataSourceReport.Tables[1].Columns["stt_rec"];


                    string relationName;
                    relationName = "Stt_rec_Relation";

                    DataRelation relation;
                    relation = new DataRelation(relationName, parent, child, false);
                    DataSourceReport.Relations.Add(relation);

                    // The layouts are rebuilt instead of reused, because sortKey and lstCol may
                    // differ from the ones the window was opened with. Here the grids bind to the
                    // same tables that the report uses.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, sortKey, tableVoucher);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
                    LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse, sortKey);
                    oBrowse.frmBrw.oBrowse.DataSource = tableVoucher.DefaultView;

                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    FieldLayout fl1 = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, lstCol, tableDetail);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fl1);
                    LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, lstCol);
                    oBrowse.frmBrw.oBrowseCt.DataSource = tableDetail.DefaultView;

                    // Old summaries are dropped so that UpdateSumaryFields rebuilds them against
                    // the new layouts without duplicates.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    oBrowse.SetActiveRecord();
                    
                }
            }
            catch (Exception ex)
            {
                // Refresh failures go to ErrorLog rather than a message box, and the open window
                // keeps whatever state it had reached.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Clears currency data on rows whose ma_nt equals DalnoLio.StartupBase.M_MA_NT0. On such a
        /// row, ma_nt, ty_gia and ty_giaf become DBNull, and a missing rate column is skipped.
        /// Tables without a ma_nt column are left unchanged.
        /// </summary>
        private static void UpdateVisibleMaNt0(DataTable tb)
        {
            if (tb == null) return;
            DataTable dt = tb;
            if (!dt.Columns.Contains("ma_nt")) return;

            var hasTyGia = dt.Columns.Contains("ty_gia");
            var hasTyGiaF = dt.Columns.Contains("ty_giaf");

            foreach (DataRow row in dt.Rows)
            {
                if (row["ma_nt"].ToString() != DalnoLio.StartupBase.M_MA_NT0) continue;

                if (hasTyGia) row["ty_gia"] = DBNull.Value;

                if (hasTyGiaF) row["ty_giaf"] = DBNull.Value;

                row["ma_nt"] = DBNull.Value;
            }

            // Accepting the changes marks the cleared rows as unchanged, so they do not appear as
            // pending edits.
            dt.AcceptChanges();
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns the query into the open window using the dialog's current values and its
            // advance filter.
            var filter = _frmLoc.GetFilter();

            QueryData(false, (DateTime)_frmLoc.txtNgay_ct1.Value, (DateTime)_frmLoc.txtNgay_ct2.Value
                , _frmLoc.txtTk_no.Text.Trim(), _frmLoc.txtTk_co.Text.Trim(), filter);
        }

        private static void oBrowse_CTRL_L(object sender, System.EventArgs e)
        {
            // Shows the same dialog instance again without blocking, so the user's last values are
            // still there.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;

            _frmLoc.Dispatcher.BeginInvoke((Action)(() =>
            {
                _frmLoc.txtNgay_ct1.Focus();
            }), DispatcherPriority.Background);

            // Closing is cancelled and the form only hidden, so _frmLoc stays usable for later
            // CTRL_R and CTRL_L calls.
            _frmLoc.Closing += (ss, ee) => {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_F7(object sender, System.EventArgs e)
        {
            SmReport4.ReportManager RptMan = new SmReport4.ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // DataSourceReport is passed by ref together with the master grid, so the helper can
            // rebuild tbPh from the grid's filtered rows before the preview.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            RptMan.Preview(DataSourceReport);
        }
    }
}
