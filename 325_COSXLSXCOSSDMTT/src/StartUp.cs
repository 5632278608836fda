/*
 * Drives the report. Run loads the command info for Menu_Id and a few system values, then opens
 * FormLoc modally. FormLoc's OK calls CallReport, which runs the stored procedure named in the
 * command info with the period and filters. CallReport then shows the second result table in a
 * browse grid and puts it in dsPrint beside a one-row title table. State is shared through static
 * fields (cmd, ds, dsPrint, oBrowse, the g_ values), so a first-load call must come before any
 * refresh, because a refresh reuses cmd's parameters and oBrowse.
 */
using System;
using System.Data;
using System.Windows;

using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using SmErrorLib;

namespace COSXLSX.COSSDMTT
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Fills the static values before the form is created, because FormLoc reads sqlTableView
        /// and ngayKy1 when it loads.
        /// </summary>
        public override void Run()
        {
            Namespace = "COSXLSX.COSSDMTT";

            try
            {
                // If no command row is found for Menu_Id, CommandInfo is null, no form is shown
                // and Run simply returns.
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                // ngayKy1 and M_NGAY_KY1 both receive the same M_NGAY_KY1 system variable.
                ngayKy1 = (DateTime)(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (DateTime)(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");


                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    SysFunc.LoadIcon(_frmLoc);
                    // The title comes from the bar column when M_LAN is "V" and from bar2
                    // otherwise. It is used for both the filter dialog and the grid.
                    Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.Title = Title;
                    // ShowDialog blocks here. The whole report, including the grid, runs inside
                    // this call because CallReport is started from the dialog's OK button.
                    _frmLoc.ShowDialog();

                }

            }
            catch (Exception e)
            {
                // Any failure while loading setup values is only shown as a message box.
                MessageBox.Show(e.Message);
            }
        }

        public static string Title = "";
        private static string strstore;
        public static DateTime M_NGAY_KY1;

        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;

        private static FormLoc _frmLoc;
        /// <summary>
        /// Lets FormLoc really close. It stays false while the grid is open, so the Closing handler
        /// added on CTRL_L cancels the close and hides the form instead.
        /// </summary>
        private static bool gridClosed;
        private static FormBrowse oBrowse;
        /// <summary>
        /// One command object for the whole session. Parameters are added on the first load, and a
        /// refresh only replaces their values.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataSet ds = new DataSet();
        /// <summary>
        /// Holds the title table at index 0 and the detail table at index 1. It is handed to the
        /// report preview.
        /// </summary>
        public static DataSet dsPrint = new DataSet();
        public static DataTable dtInfo;
        private static DataRow CommandInfo;
        public static DateTime ngayKy1;


        /// <summary>
        /// The g_ fields keep the last report arguments so that CTRL_R can rerun the report without
        /// the filter dialog.
        /// </summary>
        private static int g_nam;
        private static int g_thang;
        private static bool g_kindReport;
        private static string g_ma_dvcs;
        private static string g_so_lsx;
        private static string g_ma_sp;
        private static string g_ma_bpht;
        private static string g_nhom_bc;

        public static string sqlTableView = "v_cosxlsx-cossdmtt";



        /// <summary>
        /// A first load runs the procedure, builds and shows the grid, and blocks until it closes.
        /// A refresh reruns the same command and rebinds the open grid.
        /// </summary>
        public static void CallReport(bool isFirstLoad, int nam, int ky, string ma_dvcs,string ma_bpht, string ma_sp, string so_lsx, string nhom_bc, bool kindReport)
        {
            g_nam = nam;
            g_thang = ky;
            g_so_lsx = so_lsx;
            g_ma_sp = ma_sp;
            g_ma_dvcs = ma_dvcs;
            g_ma_bpht = ma_bpht;
            g_nhom_bc = nhom_bc;
            g_kindReport = kindReport;

            // The stored procedure name is read from the command row's store_proc column.
            strstore = CommandInfo["store_proc"].ToString();

            // KindStyleReport is 0 when kindReport is true and 1 otherwise. It picks the grid
            // columns here and the report layout in Print.
            KindStyleReport = kindReport ? 0 : 1;
            string table_show = GetTableShow(KindStyleReport, false);

            try
            {
                // dsPrint is rebuilt on every call. The title table goes in first, so the detail
                // table added later is always at index 1.
                dsPrint.Tables.Clear();
                dsPrint.Tables.Add(CreateTableInfo(nam, ky));

                #region FirstLoad

                DataTable dtTong;
                DataTable dtDetail;

                if (isFirstLoad)
                {
                    // The procedure name itself is passed as the @store parameter, and the other
                    // parameters follow in this order.
                    cmd.CommandText = "EXEC @store @nam, @ky, @Ma_dvcs, @ma_bpht, @ma_sp, @so_lsx, @nhom_bc";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    // The year and period are ints sent as Char parameters, so ADO.NET converts
                    // them to text.
                    cmd.Parameters.Add("@nam", SqlDbType.Char).Value = nam;
                    cmd.Parameters.Add("@ky", SqlDbType.Char).Value = ky;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                    cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                    cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
                    cmd.Parameters.Add("@nhom_bc", SqlDbType.VarChar).Value = nhom_bc;
                    ds = Sql.ExcuteReader(cmd);
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        dtTong = ds.Tables[0];
                        dtDetail = ds.Tables[1];
                        // Each table is removed from ds first because a DataTable can belong to
                        // only one DataSet, and the detail table is then added to dsPrint.
                        ds.Tables.Remove(dtDetail);
                        ds.Tables.Remove(dtTong);
                        dtTong.TableName = "TableTong";
                        dtDetail.TableName = "tbDetail";
                        dsPrint.Tables.Add(dtDetail);
                        dsPrint.Tables[1].TableName = "tbDetail";

                        // The grid shows the detail table's default view with the column layout
                        // from GetTableShow.
                        oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, dtDetail.DefaultView, table_show);
                        // CTRL_R reruns the report with the saved arguments, and CTRL_L brings the
                        // filter dialog back. Both use the GridKeyUp_CTRL_R delegate type.
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = Title;
                        // Rows are coloured by the tag column for the value "0".
                        oBrowse.SetRowColorByTag("tag", "0");
                    }
                }

                #endregion FirstLoad

                #region NotFirstLoad

                else
                {
                    // A refresh that comes before any successful first load has nothing to rebind,
                    // so it returns.
                    if (ds == null) return;
                    ds.Tables.Clear();


                    // @store keeps the value set on the first load. Only the filter values change.
                    cmd.Parameters["@nam"].Value = nam;
                    cmd.Parameters["@ky"].Value = ky;
                    cmd.Parameters["@ma_dvcs"].Value = ma_dvcs;
                    cmd.Parameters["@ma_bpht"].Value = ma_bpht;
                    cmd.Parameters["@ma_sp"].Value = ma_sp;
                    cmd.Parameters["@so_lsx"].Value = so_lsx;
                    cmd.Parameters["@nhom_bc"].Value = nhom_bc;
                    ds = Sql.ExcuteReader(cmd);

                    dtTong = ds.Tables[0];
                    dtDetail = ds.Tables[1];
                    ds.Tables.Remove(dtDetail);
                    ds.Tables.Remove(dtTong);
                    dtTong.TableName = "TableTong";
                    dtDetail.TableName = "tbDetail";

                    dsPrint.Tables.Add(dtDetail);
                    dsPrint.Tables[1].TableName = "tbDetail";

                    if (dtDetail != null)
                    {
                        // The grid is pointed at the new detail view. Its summaries are then
                        // cleared and rebuilt so that totals match the new rows.
                        oBrowse.frmBrw.oBrowse.DataSource = dtDetail.DefaultView;
                    }
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }


                #endregion NotFirstLoad
                // ds also gets a fresh title table after the result tables have been moved out of
                // it.
                ds.Tables.Add(CreateTableInfo(nam, ky));

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COSXLSX.COSSDMTT_1";
                    // ShowDialog blocks until the user closes the grid. Setting gridClosed
                    // afterwards lets the Closing handler pass, so FormLoc closes and Run's
                    // ShowDialog returns.
                    oBrowse.ShowDialog();

                    gridClosed = true;
                    _frmLoc.Close();
                }
            }
            catch (Exception ex)
            {
                // The error is logged. On a first load the hidden filter form is also closed, so
                // Run's ShowDialog can return.
                ErrorLog.CatchMessage(ex);
                if (isFirstLoad) { gridClosed = true; _frmLoc.Close(); }
            }
        }

        /// <summary>
        /// Sets isFirstLoad to false so the next OK refreshes this grid instead of building another
        /// one. While the grid is open, closing is cancelled and the window hidden, so the same dialog can be shown again.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.txtNam.Focus();
            _frmLoc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (gridClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Picks the grid column layout from the command row. For example, M_LAN "V" with mau_bc 0
        /// gives Vbrowse1, and any other language with 1 gives Ebrowse2. Any other mau_bc returns
        /// an empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string table_show = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            {
                                table_show = CommandInfo["Vbrowse1"].ToString();
                                break;
                            }
                        case 1:
                            {
                                table_show = CommandInfo["Vbrowse2"].ToString();
                                break;
                            }
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            {
                                table_show = CommandInfo["Ebrowse1"].ToString();
                                break;
                            }
                        case 1:
                            {
                                table_show = CommandInfo["Ebrowse2"].ToString();
                                break;
                            }
                    }
                    break;
            }
            return table_show;
        }

        /// <summary>
        /// Builds a one-row table whose two columns carry the period titles as default values, for
        /// the report header.
        /// </summary>
        public static DataTable CreateTableInfo(int nam, int ky)
        {
            DataTable tbInfo = new DataTable();
            tbInfo.TableName = "TableInfo";

            string sky = ky.ToString();
            // Pads single-digit periods: ky 3 becomes "03", while ky 11 stays "11".
            if (ky < 10) sky = "0" + ky.ToString();

            string KY_NAM = "KỲ " + sky + " NĂM " + nam.ToString();
            string KY_NAM_ENG = "PERIOD " + sky + " YEAR " + nam.ToString();

            DataColumn cot;
            cot = new DataColumn("title_ky_nam", typeof(System.String));
            cot.DefaultValue = KY_NAM;
            tbInfo.Columns.Add(cot);
            cot = new DataColumn("title_ky_nam_eng", typeof(System.String));
            cot.DefaultValue = KY_NAM_ENG;
            tbInfo.Columns.Add(cot);

            // NewRow picks up the column defaults, so the one added row already holds both titles.
            DataRow row = tbInfo.NewRow();
            tbInfo.Rows.Add(row);
            return tbInfo;
        }

        /// <summary>
        /// Reruns CallReport as a refresh, using the arguments saved from the previous call.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, g_nam, g_thang, g_ma_dvcs,g_ma_bpht, g_ma_sp, g_so_lsx, g_nhom_bc, g_kindReport);
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            // The grid is closed. The application is shut down unless the current process is named
            // ZalnoVel.
            oBrowse.frmBrw.Close();
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Stays -1 until the first CallReport sets it to 0 or 1.
        /// </summary>
        private static int KindStyleReport = -1;

        public static string title_bpht = "";
        public static string title_Sp = "";
        public static string title_bpht_eng = "";
        public static string title_Sp_eng = "";

        static void Print()
        {
            // The report file comes from the rep_file column and is created with the current
            // KindStyleReport. The grid and dsPrint's tbDetail go through SysFunc.DSCopyWithFilter
            // before the preview, and SysFunc.ResetFilter is called on the same table afterwards.
            SmReport.ReportManager  manager = new SmReport.ReportManager(JalroTra.StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsPrint, "tbDetail");
            manager.Preview(dsPrint);
            SysFunc.ResetFilter(ref dsPrint, "tbDetail");
        }
        private static decimal DecimalTryParse(object value)
        {
            decimal d = 0;
            // Returns 0 for null or for text that does not parse as a decimal, such as "abc".
            if (value != null) decimal.TryParse(value.ToString(), out d);
            return d;
        }
    }
}
