/*
 * Runs one menu command: it loads the command's settings row, shows a filter form, and builds a
 * browse grid from the stored procedure named in that row, using the filter values held in dkloc.
 * CallGridReport(true) creates the grid, fills the shared static command and shows the grid
 * modally. CallGridReport(false) reuses the same command with fresh parameters to reload the open
 * grid. Browse keys are wired to handlers: CTRL_L reopens the filter form, CTRL_R reloads the
 * grid, F5 opens a change comparison for the current row, and F7 previews a report.
 */
using DalnoLio;
using static DalnoLio.Sys;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace SmEditVcLog
{
    class StartUp : StartupBase
    {

        public static FormBrowse oBrowse;

        public static FrmLoc _frmLoc;

        public static DataSet DataSourceReport = new DataSet();

        internal static DkLoc dkloc = new DkLoc();

        /// <summary>
        /// Shared by every load: the command text and type are set only on the first load, and
        /// later loads replace only its parameters.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();

        /// <summary>
        /// Settings row for the current menu; the code reads its bar/bar2, store_proc,
        /// Vbrowse1/Ebrowse1 and rep_file columns.
        /// </summary>
        public static DataRow commandInfo;

        public override void Run()
        {
            Namespace = "SmEditVcLog";

            try
            {
                // When no settings row is found, no form is shown and control falls through to the
                // process exit.
                commandInfo = SysFunc.GetCommandInfo(Menu_Id);
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(commandInfo[IsVie ? "bar" : "bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            // Reached after the filter dialog closes or after an error is logged, so the process
            // ends either way.
            Environment.Exit(0);
        }

        public static void CallGridReport(bool isFirstLoad)
        {
            BrowseHelper.SetFieldVcno("so_ct");

            string sqlStoreProc = commandInfo["store_proc"].ToString();

            if (isFirstLoad)
            {
                cmd.CommandText = sqlStoreProc;
                cmd.CommandType = CommandType.StoredProcedure;

                // Dates are sent as eight-digit year-month-day strings rather than as date-typed
                // parameters.
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", dkloc.Ngay_ct1);
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", dkloc.Ngay_ct2);
                cmd.Parameters.Add("@So_ct1", SqlDbType.VarChar).Value = dkloc.So_ct1;
                cmd.Parameters.Add("@So_ct2", SqlDbType.VarChar).Value = dkloc.So_ct2;
                cmd.Parameters.Add("@User_name", SqlDbType.VarChar).Value = dkloc.Nsd;
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = dkloc.Ma_ct;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = dkloc.Ma_dvcs;
                cmd.Parameters.Add("@Loc_theo_NSD", SqlDbType.VarChar).Value = dkloc.Loc_theo_Nsd;

                DataSet ds = Sql.ExcuteReader(cmd);

                // The grid layout comes from the first '|' segment of the browse definition.
                oBrowse = new FormBrowse(ds.Tables[0].DefaultView, GetTableShow(0));
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;
                oBrowse.F5 += oBrowse_F5;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo[IsVie ? "bar" : "bar2"].ToString());
            }
            else
            {
                // The command object is reused, so the old parameters must be removed first;
                // otherwise each name would be sent twice.
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", dkloc.Ngay_ct1);
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", dkloc.Ngay_ct2);
                cmd.Parameters.Add("@So_ct1", SqlDbType.VarChar).Value = dkloc.So_ct1;
                cmd.Parameters.Add("@So_ct2", SqlDbType.VarChar).Value = dkloc.So_ct2;
                cmd.Parameters.Add("@User_name", SqlDbType.VarChar).Value = dkloc.Nsd;
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = dkloc.Ma_ct;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = dkloc.Ma_dvcs;
                cmd.Parameters.Add("@Loc_theo_NSD", SqlDbType.VarChar).Value = dkloc.Loc_theo_Nsd;

                var tls = GetTableShow(0);
                var data = Sql.ExcuteReader(cmd);

                // The field layout is rebuilt from the new result table before binding, so the
                // columns match the fresh data.
                oBrowse.DataGrid.FieldLayouts.Clear();
                var FLayout = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, tls, data.Tables[0]);
                oBrowse.DataGrid.FieldLayouts.Add(FLayout);
                oBrowse.DataGrid.DataSource = data.Tables[0].DefaultView;
                oBrowse.SetActiveRecord();
            }

            // First-load-only setup: hide the option button, attach F7 and block in ShowDialog;
            // the filter form is closed after the browse window is dismissed.
            if (isFirstLoad)
            {
                var btnOption = oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button;
                btnOption.Visibility = Visibility.Collapsed;

                oBrowse.frmBrw.LanguageID = "SmEditVcLogBrw";
                oBrowse.F7 += oBrowse_F7;
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Group or summary rows carry no source columns, so only data records are handled.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;

                DataRowView value = oBrowse.ActiveRecord.DataItem as DataRowView;

                var maCt = value["ma_ct"].ToString().Trim();
                var sttRec = value["stt_rec"].ToString().Trim();
                var logid0 = Data.ToLong(value["logid0"]);
                var logid = Data.ToLong(value["logid"]);
                // The log ids are converted before this check; a row with an empty ma_ct or
                // stt_rec gets no detail lookup.
                if (maCt == "" || sttRec == "") return;

                SqlCommand cmd = new SqlCommand("EXEC SmEditVcLogDetail @Ma_ct, @Stt_rec, @Logid0, @Logid");
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = maCt;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = sttRec;
                cmd.Parameters.Add("@Logid0", SqlDbType.BigInt).Value = logid0;
                cmd.Parameters.Add("@Logid", SqlDbType.BigInt).Value = logid;

                var data = Sql.ExcuteReader(cmd);

                // DataCompare builds the comparison table from the detail result, and it is shown
                // with the second layout segment.
                var dtbCompare = DataCompare.Compare(maCt, data);

                var tls = GetTableShow(1);

                var oBrw = new FormBrowse(dtbCompare.DefaultView, tls);
                oBrw.frmBrw.Title = IsVie ? "Chi tiet chinh sua" : "Detail";
                oBrw.frmBrw.LanguageID = "SmEditVcLogDetail";
                oBrw.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The existing filter form is shown again rather than recreated, so it keeps the
            // previous filter values.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            // Focus is queued at Background priority so it runs after the form has become visible
            // and finished layout.
            _frmLoc.Dispatcher.BeginInvoke((Action)(() =>
            {
                _frmLoc.txtCTTuNgay.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Closing the filter form is cancelled and the form is hidden instead, which keeps the
            // instance for later reloads.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridReport(false);
        }

        /// <summary>
        /// The layout string is chosen by language, with "V" selecting Vbrowse1 and anything else
        /// Ebrowse1, then split on '|'. For "a|b", loai 1 returns "b". An index past the last
        /// segment throws.
        /// </summary>
        static string GetTableShow(int loai)
        {
            string tableShow = string.Empty;

            switch (M_LAN)
            {
                case "V":
                    tableShow = commandInfo["Vbrowse1"].ToString();
                    break;
                default:
                    tableShow = commandInfo["Ebrowse1"].ToString();
                    break;
            }

            string[] tbLs = tableShow.Split('|');
            return tbLs[loai];
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // Order matters: the browse's filtered rows are copied into the tbPh table, the report
            // is previewed, and then the filter on that table is reset.
            ReportManager rm = new ReportManager(commandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            rm.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbPh");
        }
    }
}
