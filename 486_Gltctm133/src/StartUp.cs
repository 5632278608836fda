/*
 * Runs a date-range report. The static constructor reads number-format options. Show fills a
 * one-row filter table through a modal filter dialog, builds a stored-procedure command from it
 * and opens the report window on the returned DataSet. LoadReport repeats that cycle from the
 * filter window's current values, and Refresh reloads one page of the report on a thread-pool
 * thread, sending every DataSet change back through the window's dispatcher. All state is held in
 * static fields that these methods and the window classes share, so Show must have set loc,
 * drCommandInfo, dtFilter and the host and process ids before LoadReport, Refresh or DeleteData
 * are called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using JalroTra.ControlLib;
using SmErrorLib;
using LorlaNor;
using SysLib;

namespace Gltctm133
{
    /// <summary>
    /// Everything here is static, so a second Show in the same process overwrites the previous
    /// session's filter, command, dataset and window references.
    /// </summary>
    public class StartUp : StartupBase
    {
        #region Vars

        /// <summary>
        /// Result of the main stored procedure. Table 0 is renamed "Dmtk", and Refresh looks up the
        /// other tables by trimmed page name, so those tables must come back from the procedure
        /// under those names.
        /// </summary>
        public static DataSet dsGltctm133;
        public static DataRow drCommandInfo;
        public static DataTable dtInfo;
        /// <summary>
        /// Single-row table bound to the filter dialog; row 0 is read for the third and fourth
        /// dates and bu_tru every time a command is built.
        /// </summary>
        private static DataTable dtFilter = new DataTable("Filter");
        private static SqlCommand CmdQuery;
        /// <summary>
        /// Pieces of the Vbrowse1 or Ebrowse1 command-info value, split on '|'.
        /// </summary>
        private static string[] sFieldArrays;

        /// <summary>
        /// These keep default(DateTime) until a filter dialog has been accepted, and the first
        /// filter row is seeded from _ngay_ct1 and _ngay_ct2 as they stand then.
        /// </summary>
        public static DateTime _ngay_ct1;
        public static DateTime _ngay_ct2;
        public static DateTime _ngay_ct3;
        public static DateTime _ngay_ct4;

        /// <summary>
        /// Overwritten from the M_MA_NT0 option on every Show.
        /// </summary>
        public static string M_ma_nt0 = "VND";
        /// <summary>
        /// Both amount formats get ";#" appended in the static constructor; a missing option
        /// therefore becomes just ";#", because concatenating null with a string yields the string.
        /// </summary>
        public static string sIp_tien;
        public static string sIp_tien_nt;
        public static string sIp_sl;
        public static string sNum_separator;
        private static string sMau_report = "";
        private static string _ma_dvcs = "";
        public static string TemplateFields = "";
        public static bool _Bu_tru = false;

        public static Gltctm15Loc loc;
        public static Gltctm15X view;
        public static List<XamDataGrid[]> dgw;

        /// <summary>
        /// Together these tag this run's rows on the server: each command sends them, and
        /// DeleteData removes rows that match both.
        /// </summary>
        public static string process_id;
        public static string host_name;

        /// <summary>
        /// Set by LoadReport from cbmau_bc; it stays 0 until then.
        /// </summary>
        public static int mau_bc = 0;

        /// <summary>
        /// Compared with "1" to decide whether the report window opens maximized.
        /// </summary>
        public static string M_BRW_MAXIMIZE = "0";
        private static string _ten_gd;
        private static string _ten_ktt;
        public static string Kieu_In = "2";

        /// <summary>
        /// Its separators are replaced in the static constructor, so its formatting is not plain
        /// en-US.
        /// </summary>
        public static CultureInfo enusCulture = new CultureInfo("en-US");

        /// <summary>
        /// Cache for TT133Gltctm; null means not loaded yet.
        /// </summary>
        public static DataTable _tt133gltctm=null;

        public static SqlCommand _cmdGetData;

        #endregion Vars

        /// <summary>
        /// Namespace is set before Show so it is in place for everything Show opens.
        /// </summary>
        public override void Run()
        {
            Namespace = "Gltctm133";
            Show(Menu_Id);
        }

        public static string M_Ip_SL
        {
            get { return sIp_sl; }
        }
        /// <summary>
        /// Returns the option value with ";#" appended.
        /// </summary>
        public static string M_Ip_Tien
        {
            get
            {
                    return sIp_tien;
            }
        }
        public static string M_Ip_Tien_nt
        {
            get
            {
                    return sIp_tien_nt;
            }
        }



        /// <summary>
        /// Loaded from the database on first access and then kept for the process lifetime, so
        /// later edits to the table are not seen.
        /// </summary>
        public static DataTable TT133Gltctm
        {
            get {
                if (_tt133gltctm!=null)
                return _tt133gltctm;
                else
                {
                    // chi_tieu joins the trimmed page_order, ". " and title, so page_order "3 "
                    // with title "X" gives "3. X"; chi_tieu2 does the same with title2.
                    string sql = "SELECT rtrim(page_order) + '. ' +title as chi_tieu"
+ ",rtrim(page_order) + '. ' +title2 as chi_tieu2, page_order, page, dbf_mau, [order], field, field2, title, title2, [procedure], aolddata, aresult, f2, f3, f4, f8, report FROM TT133Gltctm ORDER BY page_order";
                    _tt133gltctm = SysObj.ExcuteReader(new SqlCommand(sql)).Tables[0];
                    return _tt133gltctm;
                }
            }
        }

        /// <summary>
        /// Any failure is swallowed; if the remote object cannot be set up, the options stay null
        /// and the culture separators below are never applied.
        /// </summary>
        static StartUp()
        {
            try
            {
                SysLib.RemotingClient.InitClientRemoteObject(ref SysObj);

                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
                sIp_tien = SysObj.GetOption("M_IP_TIEN") + ";#";
                sIp_tien_nt = SysObj.GetOption("M_IP_TIEN_NT") + ";#";

                // The shared culture then formats 1234.5 as "1,234.5" and uses "-" between date
                // parts.
                enusCulture.NumberFormat.NumberDecimalSeparator = ".";
                enusCulture.NumberFormat.NumberGroupSeparator = ",";
                enusCulture.DateTimeFormat.DateSeparator = "-";
            }
            catch (Exception) { }
        }

        /// <summary>
        /// dtFilter is static, so it is made anew here; adding its columns a second time would
        /// throw DuplicateNameException.
        /// </summary>
        private void Show(string id)
        {
            // The options are read before the command-info check, so they are refreshed even when
            // the method then returns without opening anything.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            M_BRW_MAXIMIZE = SysObj.GetOption("M_BRW_MAXIMIZE").ToString().Trim();
            _ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            _ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            // Missing command info ends the method quietly: no dialog, no window.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            process_id = Process.GetCurrentProcess().Id.ToString();
            host_name = Environment.MachineName;

            // Rows.Add fills columns by position, so the seven values added later land in the four
            // date columns, ten_gd, ten_ktt and so_trang; every later column stays DBNull.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3", typeof(DateTime)), new DataColumn("ngay_ct4", typeof(DateTime)) });
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("so_trang", typeof(int));
            dtInfo.Columns.Add("ngay_gio_in");
            dtInfo.Columns.Add("kieu_in", typeof(int));

            dtInfo.Columns.Add("noi_dung03");
            dtInfo.Columns.Add("noi_dung04");
            dtInfo.Columns.Add("noi_dung05");
            dtInfo.Columns.Add("noi_dung06");
            dtInfo.Columns.Add("noi_dung07");
            dtInfo.Columns.Add("noi_dung08");
            dtInfo.Columns.Add("noi_dung11");
            dtInfo.Columns.Add("noi_dung12");
            dtInfo.Columns.Add("noi_dung14");
            dtInfo.Columns.Add("noi_dung16");
            dtInfo.Columns.Add("noi_dung18");
            dtInfo.Columns.Add("noi_dung19");

            // Column order matters: the Rows.Add below supplies values positionally for ngay_ct1
            // to ngay_ct4, bu_tru, mau_bc and chon_mau.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3", typeof(DateTime)), new DataColumn("ngay_ct4", typeof(DateTime)) });

            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("bu_tru", typeof(bool)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string)) });

            // The third and fourth dates start as DBNull, which later selects the one-year-back
            // defaults.
            dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2, null, null, _Bu_tru, 1, "Gltctm133");

            // Language "V" selects the V-prefixed command-info column and any other value the
            // E-prefixed one; the titles below follow the same rule with Title and Title2.
            if (M_LAN == "V") sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            loc = new Gltctm15Loc();
            loc.DisplayLanguage = M_LAN;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;

            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            // The report window is built at ApplicationIdle priority, so creation can happen while
            // the modal filter dialog is pumping messages.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                view = new Gltctm15X();
            }), DispatcherPriority.ApplicationIdle);
            if (M_LAN != "V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            // A cancelled filter dialog closes the whole application, unless it is running inside
            // ZalnoVel.
            if (!loc.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown();
            }
            else
            {
                // Dates pass through ToString and Parse, so they round-trip through the current
                // culture's date format.
                _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
                _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());

                var obj = dtFilter.Rows[0]["ngay_ct3"];
                // An empty third date falls back to twelve months before the first; AddMonths
                // keeps day and month and clamps a leap day to the 28th.
                if (obj == null || obj is DBNull) _ngay_ct3 = _ngay_ct1.AddMonths(-12);
                else _ngay_ct3 = (DateTime)dtFilter.Rows[0]["ngay_ct3"];

                obj = dtFilter.Rows[0]["ngay_ct4"];
                if (obj == null || obj is DBNull) _ngay_ct4 = _ngay_ct2.AddMonths(-12);
                else _ngay_ct4 = (DateTime)dtFilter.Rows[0]["ngay_ct4"];

                // Value.ToString throws if the combo has no value; this is outside the try below,
                // so it is not logged by it.
                sMau_report = loc.cboChon_mau.Value.ToString().Trim();

                _ma_dvcs = loc.txtMaDVCS.Text.Trim();

                // The procedure name comes from the command-info row's store_proc column.
                CmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
                CmdQuery.CommandType = CommandType.StoredProcedure;
                CmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                CmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                // These two send the raw filter value, so an empty date reaches the procedure as
                // NULL, while dtInfo carries the derived twelve-month default.
                CmdQuery.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
                CmdQuery.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
                // A trailing % is appended, so a unit code "A" is sent as "A%" and an empty code
                // as "%".
                CmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
                CmdQuery.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
                CmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
                CmdQuery.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name;
                CmdQuery.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;


                dtInfo.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4, _ten_gd, _ten_ktt, 2 });

                // Covers the case where the idle-priority creation above has not run yet.
                if (view == null) view = new Gltctm15X();

                view.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
                if (SysObj.GetOption("M_BRW_MAXIMIZE").ToString().Trim() == "1") view.WindowState = System.Windows.WindowState.Maximized;
                if (M_LAN != "V") view.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

                try
                {
                    // If the query throws, the error is logged and the window is never shown, and
                    // _cmdGetData keeps whatever value it had before.
                    dsGltctm133 = SysObj.ExcuteReader(CmdQuery);
                    dsGltctm133.Tables[0].TableName = "Dmtk";

                    _cmdGetData = new SqlCommand();
                    _cmdGetData.CommandType = CommandType.StoredProcedure;
                    _cmdGetData.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                    _cmdGetData.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                    _cmdGetData.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
                    _cmdGetData.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
                    _cmdGetData.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
                    _cmdGetData.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
                    _cmdGetData.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
                    _cmdGetData.Parameters.Add("@Page", SqlDbType.VarChar).Value = "";
                    _cmdGetData.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name;
                    _cmdGetData.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;

                    // Blocks until the report window closes.
                    view.ShowDialog();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
        }

        /// <summary>
        /// IsFirstLoad true creates and opens a new modal window; false reuses the existing view
        /// and reloads it through frmGltctm15X_Loaded, so view must already exist in that case.
        /// </summary>
        public static void LoadReport(bool IsFirstLoad)
        {
            // Reads from the open filter window, so loc must still hold the dialog used by Show.
            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());

            var obj = dtFilter.Rows[0]["ngay_ct3"];
            if (obj == null || obj is DBNull) _ngay_ct3 = _ngay_ct1.AddMonths(-12);
            else _ngay_ct3 = (DateTime)dtFilter.Rows[0]["ngay_ct3"];

            obj = dtFilter.Rows[0]["ngay_ct4"];
            if (obj == null || obj is DBNull) _ngay_ct4 = _ngay_ct2.AddMonths(-12);
            else _ngay_ct4 = (DateTime)dtFilter.Rows[0]["ngay_ct4"];

            sMau_report = loc.cboChon_mau.Value.ToString().Trim();
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();

            CmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            CmdQuery.CommandType = CommandType.StoredProcedure;
            CmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
            CmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
            CmdQuery.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
            CmdQuery.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
            CmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            CmdQuery.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
            CmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
            CmdQuery.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name;
            CmdQuery.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;
            // int.Parse throws on a non-numeric combo value; this is outside the try, so the
            // exception propagates to the caller.
            mau_bc = int.Parse(loc.cbmau_bc.Value.ToString());

            // Clearing only on reloads keeps a single info row per reload.
            if (!IsFirstLoad) dtInfo.Rows.Clear();
            dtInfo.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4, _ten_gd, _ten_ktt, 2 });

            if (IsFirstLoad)
            {
                view = new Gltctm15X();
                view.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
                if (M_BRW_MAXIMIZE == "1") view.WindowState = System.Windows.WindowState.Maximized;
            }
            // Applied on both paths, so a reloaded window also switches to the Title2 caption.
            if (M_LAN != "V") view.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            try
            {
                dsGltctm133 = new DataSet();
                // The empty DataSet is replaced straight away by the query result.
                dsGltctm133 = SysObj.ExcuteReader(CmdQuery);
                dsGltctm133.Tables[0].TableName = "Dmtk";
                // The command rebuild is queued at Background priority rather than run inline, so
                // code that reads _cmdGetData before the dispatcher reaches it still sees the
                // previous command.
                view.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _cmdGetData = new SqlCommand();
                    _cmdGetData.CommandType = CommandType.StoredProcedure;
                    _cmdGetData.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                    _cmdGetData.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                    _cmdGetData.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
                    _cmdGetData.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
                    _cmdGetData.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
                    _cmdGetData.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
                    _cmdGetData.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
                    _cmdGetData.Parameters.Add("@Page", SqlDbType.VarChar).Value = "";
                    _cmdGetData.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name;
                    _cmdGetData.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;
                }), DispatcherPriority.Background);
                // On reload the loaded handler is called directly with null sender and args to
                // re-bind the new dataset.
                if (IsFirstLoad) view.ShowDialog();
                else view.frmGltctm15X_Loaded(null, null);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Only an exact single match in the page lookup starts work; zero or several matching rows
        /// do nothing. The server calls run on a pool thread, and each DataSet change goes back to
        /// the window's dispatcher.
        /// </summary>
        public static void Refresh(string pagename)
        {
            var _drs = TT133Gltctm.Select("page LIKE '" + pagename + "'");
            if (_drs.Length == 1)
                System.Threading.ThreadPool.QueueUserWorkItem((ss) =>
                {
                    try
                    {
                        // Reuses CmdQuery as last built by Show or LoadReport, so it runs with the
                        // filter values of that call.
                        DataSet ds = SysObj.ExcuteReader(CmdQuery);
                        // Invoke is synchronous, so the main table is replaced before the page
                        // query starts.
                        view.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            // Clearing and merging keeps the same DataTable object, so whatever is
                            // bound to it sees the new rows.
                            dsGltctm133.Tables[0].Rows.Clear();
                            dsGltctm133.Tables[0].Merge(ds.Tables[0].Copy());
                        }));

                        // The procedure name comes from the lookup row, and the command gets its
                        // own connection built from the default connection string.
                        var cmd = new SqlCommand(string.Format(_drs[0]["procedure"].ToString()), new SqlConnection(SysObj.DEFAULT_CONNECTION_STRING));
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                        cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                        cmd.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
                        cmd.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
                        cmd.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
                        cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
                        cmd.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
                        // Unlike _cmdGetData, this command sends the page value from the lookup
                        // row.
                        cmd.Parameters.Add("@Page", SqlDbType.VarChar).Value = _drs[0]["page"].ToString();
                        cmd.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name;
                        cmd.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;

                        SqlDataAdapter daSQl5 = new SqlDataAdapter(cmd);
                        DataTable dataTableSubReport = new DataTable();
                        // The adapter opens the closed connection for Fill and closes it again
                        // afterwards.
                        daSQl5.Fill(dataTableSubReport);

                        view.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            // The dataset must already contain a table named after the trimmed
                            // page value; otherwise the indexer returns null and this step throws.
                            dsGltctm133.Tables[_drs[0]["page"].ToString().Trim()].Rows.Clear();
                            dsGltctm133.Tables[_drs[0]["page"].ToString().Trim()].Merge(dataTableSubReport);
                        }));

                        // Queued without waiting, so an exception here happens later on the
                        // dispatcher and is not caught by the catch below.
                        view.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            dsGltctm133.Tables[_drs[0]["page"].ToString().Trim()].AcceptChanges();
                            // Each entry is matched through its first grid's GridLayout parent;
                            // the first layout whose Name equals pagename is reloaded and the loop
                            // stops.
                            foreach (XamDataGrid[] tt in StartUp.dgw)
                            {
                                var layout = ControlFunction.GetParentControl2(tt[0], typeof(GridLayout)) as GridLayout;
                                if (layout.Name == pagename)
                                {
                                    view.Load(tt);
                                    break;
                                }
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        // Errors from the queries and the two synchronous dispatcher calls are
                        // logged here and the refresh ends.
                        ErrorLog.CatchMessage(ex);
                    }
                });
        }

        /// <summary>
        /// Sends one batch of ten DELETE statements, a pair of tables per group, each limited to
        /// rows carrying this run's machine name and process id.
        /// </summary>
        public static void DeleteData()
        {
            string sql = "DELETE TT133TmCkkh WHERE computername = @computername AND processid = @processid;";
            sql += "DELETE TT133TmCkkh0 WHERE computername = @computername AND processid = @processid;";

            sql += "DELETE TT133TmCktk WHERE computername = @computername AND processid = @processid;";
            sql += "DELETE TT133TmCktk0 WHERE computername = @computername AND processid = @processid;";

            sql += "DELETE TT133TmCkvv WHERE computername = @computername AND processid = @processid;";
            sql += "DELETE TT133TmCkvv0 WHERE computername = @computername AND processid = @processid;";

            sql += "DELETE TT133TmCt00Tmp WHERE computername = @computername AND processid = @processid;";
            sql += "DELETE TT133TmCt00Tmp0 WHERE computername = @computername AND processid = @processid;";

            sql += "DELETE TT133TmpSoDu WHERE computername = @computername AND processid = @processid;";
            sql += "DELETE TT133TmpSoDu0 WHERE computername = @computername AND processid = @processid;";

            SqlCommand cmd = new SqlCommand(sql);
            // If Show has not run, both ids are sent as empty strings and match only rows stored
            // with empty values.
            cmd.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name ?? "";
            cmd.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id ?? "";
            SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// For each table that has any of chi_tieu, chi_tieu2, noi_dung or noi_dung2, adds the
        /// matching "_html" column once and fills it for every row; calling it again overwrites the
        /// column values. A null DataSet is ignored.
        /// </summary>
        public static void AddHtmlField(DataSet ds)
        {
            if (ds == null) return;
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.Columns.Contains("chi_tieu"))
                {
                    if (!dt.Columns.Contains("chi_tieu_html")) dt.Columns.Add("chi_tieu_html");
                    foreach (DataRow dr in dt.Rows)
                    {
                        // A DBNull cell gives an empty string through ToString, which AddHtmlChar
                        // returns unchanged.
                        dr["chi_tieu_html"] = AddHtmlChar(dr["chi_tieu"].ToString());
                    }
                }
                if (dt.Columns.Contains("chi_tieu2"))
                {
                    if (!dt.Columns.Contains("chi_tieu2_html")) dt.Columns.Add("chi_tieu2_html");
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr["chi_tieu2_html"] = AddHtmlChar(dr["chi_tieu2"].ToString());
                    }
                }
                if (dt.Columns.Contains("noi_dung"))
                {
                    if (!dt.Columns.Contains("noi_dung_html")) dt.Columns.Add("noi_dung_html");
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr["noi_dung_html"] = AddHtmlChar(dr["noi_dung"].ToString());
                    }
                }
                if (dt.Columns.Contains("noi_dung2"))
                {
                    if (!dt.Columns.Contains("noi_dung2_html")) dt.Columns.Add("noi_dung2_html");
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr["noi_dung2_html"] = AddHtmlChar(dr["noi_dung2"].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each leading space or non-breaking space with "&amp;nbsp;" up to the first
        /// other character; later spaces stay as they are. For example, "  A B" becomes
        /// "&amp;nbsp;&amp;nbsp;A B". Null or empty input is returned as is.
        /// </summary>
        public static string AddHtmlChar(string chi_tieu)
        {
            if (string.IsNullOrEmpty(chi_tieu)) return chi_tieu;
            bool isEmpty = true;
            // Select is lazy and the captured isEmpty flag changes as it runs, so the sequence is
            // correct only on its first enumeration, the single foreach below.
            var rs = chi_tieu.ToCharArray().Select(x =>
            {
                if ((x == ' ' || x == '\u00A0') && isEmpty) return "&nbsp;";
                isEmpty = false;
                return x.ToString();
            });

            var r = "";
            foreach (string x in rs) r += x;
            return r;
        }
    }
}
