/*
 * Drives the report: Show reads the menu's command record, prepares a one-row header table and a
 * one-row filter table, and opens the filter dialog modally. When the user confirms, the dialog
 * calls CallReport, which builds a stored-procedure command from the filter row and either creates
 * and shows the browse window or reloads its rows. The browse window's keys reuse the same static
 * command and data: F7 previews the report, Ctrl+R reruns the query and Ctrl+L shows the hidden
 * filter dialog again. Every member relies on static fields that Show sets up, so Show must run
 * first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace FaSots1
{
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Latest query result; F7 copies its first table into the report data.
        /// </summary>
        static DataSet dsFaSots1;
        /// <summary>
        /// Menu command record that supplies store_proc, the bar and bar2 titles, the Vbrowse and
        /// Ebrowse layouts and rep_file.
        /// </summary>
        static DataRow drCommandInfo;
        /// <summary>
        /// One row that the dialog edits; CallReport reads nam, ky, ma_bpts, ngay_giam_ts and
        /// ngay_ms from row 0.
        /// </summary>
        public static DataTable dtFilter = new DataTable("Filter");
        static FormBrowse oBrowse;
        /// <summary>
        /// One-row header with Vietnamese and English captions; CallReport fills it and F7 puts a
        /// copy of it first in the report data set.
        /// </summary>
        static DataTable dtInfo;
        public static FaSots1Loc loc;
        /// <summary>
        /// Kept after CallReport so that Ctrl+R reruns the query with exactly the same parameters.
        /// </summary>
        static SqlCommand cmdQuery;
        private string storeUpdate = "";
        /// <summary>
        /// Selects the browse layout: 0 picks Vbrowse1 or Ebrowse1, any other value picks the
        /// second layout.
        /// </summary>
        static int nMau_bc = 0;
        public static string M_ma_nt0;
        static int nYear = (DateTime.Now).Year;
        static int nMonth = 12;
        static string sMa_bpts = "";
        public static string sTen_bpts = "";
        public static string sTen_bpts_eng = "";
        static string[] sFieldArrays;
        public static String[] store;
        public static DateTime M_ngay_ct0;

        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "FaSots1";
            Show(JalroTra.StartupBase.Menu_Id);
        }

        void Show(String menu_Id)
        {
            M_ma_nt0 = JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            drCommandInfo = SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, menu_Id);
            // Without a command record for the menu id nothing can run; a standalone process
            // exits, and inside ZalnoVel only this call returns.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            M_ngay_ct0 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(System.DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(System.DateTime)));
            dtInfo.Columns.Add("nam", typeof(Int32));
            dtInfo.Columns.Add("ky", typeof(Int32));
            dtInfo.Columns.Add("ky_bc");
            dtInfo.Columns.Add("ma_bpts");
            dtInfo.Columns.Add("ten_bpts");
            dtInfo.Columns.Add("bo_phan");
            dtInfo.Columns.Add("ngay_ms");
            dtInfo.Columns.Add("ky_bc_eng");
            dtInfo.Columns.Add("ten_bpts_eng");
            dtInfo.Columns.Add("bo_phan_eng");
            dtInfo.Columns.Add("ngay_ms_eng");
            // Exactly one row is added, because CallReport writes only Rows[0].
            dtInfo.Rows.Add(dtInfo.NewRow());

            // Bounds of the current period from NgayTC; they seed ngay_ct1 and ngay_ct2 in the
            // filter row.
            DateTime dtDate1_Thang = LorlaNor.NgayTC.StartOfPeriod(DateTime.Now.Year, DateTime.Now.Month);
            DateTime dtDate2_Thang = LorlaNor.NgayTC.EndOfPeriod(DateTime.Now.Year, DateTime.Now.Month);

            // The table is static, so it is made anew; a second Show in the same process would
            // otherwise add duplicate columns and throw.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("nam", typeof(int));
            dtFilter.Columns.Add("ky", typeof(int));
            dtFilter.Columns.Add("ngay_ct1", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct2", typeof(DateTime));
            dtFilter.Columns.Add("ngay_giam_ts", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ms", typeof(DateTime));
            dtFilter.Columns.Add("ma_bpts");
            // Values follow the column order above: current year, ky 12, the period bounds, no
            // reduction or opening date, and a blank department code.
            dtFilter.Rows.Add(new object[] { DateTime.Now.Year, 12, dtDate1_Thang, dtDate2_Thang, DBNull.Value, DBNull.Value, "" });

            // The first entry names the query procedure; a second one, if present, is kept in
            // storeUpdate.
            store = drCommandInfo["store_proc"].ToString().Split(";".ToCharArray());
            //store set
            if (store.Length == 0) return;
            if (store.Length > 1) storeUpdate = store[1];

            loc = new FaSots1Loc();
            loc.DataContext = dtFilter;
            loc.BindingSysObj = JalroTra.StartupBase.SysObj;
            // The title comes from bar when M_LAN is "V", otherwise from bar2, and then passes
            // through Cat_Dau.
            loc.Title = drCommandInfo[JalroTra.StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString();
            loc.Title = LorlaNor.SysFunc.Cat_Dau(loc.Title);
            LorlaNor.SysFunc.LoadIcon(loc);

            // CallReport, and on the first run the whole browse window, run from the dialog's OK
            // handler inside this call; a cancelled or null result exits a standalone process.
            bool? bShow = loc.ShowDialog();
            if (bShow == null || bShow == false)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
        }

        public static void CallReport(bool IsFirst)
        {
            // nam and ky are cast straight to int, so the dialog must leave them as non-null
            // integers.
            nYear = (int)dtFilter.Rows[0]["nam"];
            nMonth = (int)dtFilter.Rows[0]["ky"];
            sMa_bpts = dtFilter.Rows[0]["ma_bpts"].ToString().Trim();
            String store_loc = sMa_bpts;

            cmdQuery = new SqlCommand(store[0]);
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
            cmdQuery.Parameters.Add("@Ky", SqlDbType.Int).Value = nMonth;
            cmdQuery.Parameters.Add("@Ma_bpts", SqlDbType.VarChar).Value = store_loc;
            // ngay_giam_ts is passed as stored, including DBNull.
            cmdQuery.Parameters.Add("@Ngay_giam_ts", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_giam_ts"];

            dtInfo.Rows[0]["nam"] = nYear;
            dtInfo.Rows[0]["ky"] = nMonth;

            dtInfo.Rows[0]["ky_bc"] = string.Format("NĂM: {0}", nYear);//NĂM
            dtInfo.Rows[0]["ma_bpts"] = sMa_bpts;
            dtInfo.Rows[0]["ten_bpts"] = sTen_bpts;
            // The department lines join code and name and are upper-cased; code BP1 with name Kho
            // gives "BỘ PHẬN SỬ DỤNG: BP1 - KHO".
            dtInfo.Rows[0]["bo_phan"] = string.Format("Bộ phận sử dụng: {0} - {1}", sMa_bpts, sTen_bpts).ToUpper();
            dtInfo.Rows[0]["ngay_ms"] = string.Format("Ngày mở sổ:  {0:dd-MM-yyyy}", dtFilter.Rows[0]["ngay_ms"]);

            dtInfo.Rows[0]["ky_bc_eng"] = string.Format("YEAR: {0}", nYear);//NĂM
            dtInfo.Rows[0]["ten_bpts_eng"] = sTen_bpts;
            dtInfo.Rows[0]["bo_phan_eng"] = string.Format("Using department: {0} - {1}", sMa_bpts, sTen_bpts_eng).ToUpper();
            dtInfo.Rows[0]["ngay_ms_eng"] = string.Format("Date opened:  {0:dd-MM-yyyy}", dtFilter.Rows[0]["ngay_ms"]);

            // The @Advance condition starts at 1=1, adds a prefix match on the unit code with
            // single quotes doubled, and adds the grid filter unless it is empty or just 1=1; unit
            // code A gives "1=1 AND ma_dvcs LIKE 'A%'".
            string sPositionMa_dvcs = "1=1";
            if (!String.IsNullOrEmpty(loc.txtMa_dvcs.Text))
            {
                sPositionMa_dvcs = sPositionMa_dvcs + " AND ma_dvcs LIKE '" + loc.txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";
            }
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter != "1=1")
                sPositionMa_dvcs = sPositionMa_dvcs + " AND " + loc.AdvanceFilter;
            // The condition always starts with 1=1, so this test always passes and @Advance is
            // always sent.
            if (sPositionMa_dvcs.Length > 0)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = sPositionMa_dvcs;

            // The first call runs the query, chooses the browse layout by language and nMau_bc,
            // builds FormBrowse over the first result table and hooks its keys; a null or empty
            // result returns before any window exists.
            if (IsFirst)
            {
                dsFaSots1 = new DataSet();
                dsFaSots1 = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
                if (dsFaSots1 == null || dsFaSots1.Tables.Count == 0) return;
                if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    if (nMau_bc == 0) sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                    else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                else
                    if (nMau_bc == 0) sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                    else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                // Only the first '|' segment is used as the browse format.
                string sBrowseFormat = sFieldArrays[0];
                oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, dsFaSots1.Tables[0].DefaultView, sBrowseFormat);

                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // The CTRL_L event takes the GridKeyUp_CTRL_R delegate type.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.EscToClose = true;
                oBrowse.frmBrw.Title = drCommandInfo[JalroTra.StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString().Trim();
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(oBrowse.frmBrw.Title);
            }
            else
            {
                // A failed query leaves the shown rows and dsFaSots1 as they were, so F7 still
                // prints them.
                DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
                if (ds == null || ds.Tables.Count == 0) return;
                dsFaSots1 = ds;
                oBrowse.DataGrid.DataSource = dsFaSots1.Tables[0].DefaultView;
                // The old summaries are cleared and then rebuilt for the new view before the
                // active record is set again.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            // Only the first call shows the browse window; a standalone process exits once the
            // user closes it, while later calls return right after refreshing.
            if (IsFirst)
            {
                oBrowse.frmBrw.LanguageID = "FaSots1_1";
                oBrowse.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, the next OK refreshes this browse window instead of opening
            // another one.
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;

            // The year box gets focus at Background priority, after the shown dialog has finished
            // its layout.
            loc.Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.txtYear.Focus();
            }), DispatcherPriority.Background);

            // Closing is cancelled and the dialog is only hidden, which keeps the instance for the
            // next Ctrl+L; each press adds one more such handler.
            loc.Closing += new CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;

            } );
            
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager Manager = new SmReport.ReportManager(JalroTra.StartupBase.SysObj, drCommandInfo["rep_file"].ToString());
            DataSet dtReport = new DataSet();

            // The report data set holds a copy of dtInfo first, then a copy of the current
            // result's first table, and both go through DSCopyWithFilter with the grid before
            // Preview.
            dtReport.Tables.Add(dtInfo.Copy());
            dtReport.Tables.Add(dsFaSots1.Tables[0].Copy());

            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dtReport, "Table");
            Manager.Preview(dtReport);
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns the saved command and restores the active row by index: active row 5 with 8
            // rows returned reselects row 5, while row 0, or 5 or fewer rows returned, leaves the
            // grid's default.
            int nIndex = 0;
            if (oBrowse.ActiveRecord != null)
                nIndex = oBrowse.ActiveRecord.Index;

            dsFaSots1 = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
            if (dsFaSots1 == null || dsFaSots1.Tables.Count == 0) return;

            oBrowse.DataGrid.DataSource = dsFaSots1.Tables[0].DefaultView;
            if (nIndex > 0 && oBrowse.DataGrid.Records.Count > 0 && oBrowse.DataGrid.Records.Count > nIndex)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[nIndex];
        }

    }
}
