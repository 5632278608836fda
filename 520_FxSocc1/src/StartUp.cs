/*
 * Drives the report. Run reads the command info for the menu id, prepares a one-row header table
 * and a one-row filter table, and opens the filter form bound to the filter table. When the form
 * is confirmed, CallReport reads the filter row, fills the header row, builds a stored-procedure
 * command, runs it and shows the result in a browse grid whose column list is trimmed to the
 * detail level. All state lives in static fields shared by the form and the key handlers: F7
 * previews the printed report, Ctrl+R reruns the last command, and Ctrl+L reopens the filter form
 * so its next OK refreshes the same browse.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using LorlaNor;
using LorlaNor.SM;
using LorlaNor.SM.FormBrowse;

using SmReport;

using JalroTra;

namespace FxSocc1
{
    class StartUp : StartupBase
    {
        #region    Constants and Fields

        static DataSet dsFaSots1;
        static DataRow drCommandInfo;

        static FormBrowse oBrowse;

        /// <summary>
        /// Single-row table that the filter form edits through its DataContext; CallReport reads
        /// row 0.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// Single-row header table holding the report texts in Vietnamese and English; F7 sends a
        /// copy of it to the report.
        /// </summary>
        static DataTable dtInfo;

        static string storeUpdate = "";
        static int nMau_bc = 0;

        /// <summary>
        /// Kept after CallReport so Ctrl+R can run the same procedure with the same parameters
        /// again.
        /// </summary>
        static SqlCommand cmdQuery = null;

        static int nYear = DateTime.Now.Year;
        static int nMonth = 12;

        public static string M_ma_nt0;
        
        static string[] sFieldArrays;

        static string sMa_bpts = "";
        /// <summary>
        /// Set by the filter form's department lookup before CallReport reads them.
        /// </summary>
        public static string sTen_bpts = "";
        public static string sTen_bpts_eng = "";
        static FaSots1Loc loc;

        public static DateTime M_ngay_ct0;

        #endregion

        #region    Methods

        public override void Run()
        {
            Namespace = "FxSocc1";
            Show(Menu_Id);
        }

        private void Show(string menu_Id)
        {
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, menu_Id);
            // Without command info there is nothing to show. Inside the ZalnoVel host this just
            // returns; otherwise the application shuts down.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) { if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) return; else { Application.Current.Shutdown(); return; } }

            // M_ngay_ct0 takes the system variable M_NGAY_KY1, which must hold a DateTime for this
            // cast to succeed.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("nam", typeof(int));
            dtInfo.Columns.Add("ky", typeof(int));
            dtInfo.Columns.Add("ky_bc");   /* Kỳ báo cáo */
            dtInfo.Columns.Add("ma_bpts");
            dtInfo.Columns.Add("ten_bpts");
            dtInfo.Columns.Add("bo_phan");
            dtInfo.Columns.Add("ngay_ms");
            dtInfo.Columns.Add("ky_bc_eng");   /* Kỳ báo cáo */
            dtInfo.Columns.Add("ten_bpts_eng");
            dtInfo.Columns.Add("bo_phan_eng");
            dtInfo.Columns.Add("ngay_ms_eng");

            // Adds one empty row so CallReport can write into Rows[0] without adding rows itself.
            dtInfo.Rows.Add(dtInfo.NewRow());

            DateTime ngay_ct1 = NgayTC.StartOfPeriod(DateTime.Now.Year, DateTime.Now.Month);
            DateTime ngay_ct2 = NgayTC.EndOfPeriod(DateTime.Now.Year, DateTime.Now.Month);
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("nam", typeof(int));
            dtFilter.Columns.Add("ky", typeof(int));
            dtFilter.Columns.Add("ngay_ct1", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct2", typeof(DateTime));
            dtFilter.Columns.Add("ngay_giam_ts", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ms", typeof(DateTime));
            dtFilter.Columns.Add("ma_bpts");
            // The defaults are the current year, ky 12, the current period's dates, empty dates
            // for asset reduction and book opening, and an empty department code.
            dtFilter.Rows.Add(new object[] { DateTime.Now.Year, 12, ngay_ct1, ngay_ct2, DBNull.Value, DBNull.Value, "" });

            loc = new FaSots1Loc();
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            // The form title comes from "bar" or "bar2" according to the language and is passed
            // through Cat_Dau.
            loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
            LorlaNor.SysFunc.LoadIcon(loc);

            if (!loc.ShowDialog()) return;
        }

        public static void CallReport(bool IsFirstLoad)
        {
            // store_proc holds procedure names separated by ';'. For "procA;procB" the query runs
            // procA and storeUpdate keeps procB.
            string[] astrStoreProc = drCommandInfo["store_proc"].ToString().Split(";".ToCharArray());
            if (astrStoreProc.Length == 0) return;
            if (astrStoreProc.Length > 1) storeUpdate = astrStoreProc[1];  /* Store update grid */

            // The nam and ky cells must hold integers, or these casts throw.
            nYear = (int)dtFilter.Rows[0]["nam"];
            nMonth = (int)dtFilter.Rows[0]["ky"];

            sMa_bpts = dtFilter.Rows[0]["ma_bpts"].ToString().Trim();
            string pma_bpcc = sMa_bpts;
            // ngay_giam_ts is passed through unchanged; if it is still DBNull the parameter goes
            // to the server as SQL NULL.
            object pngay_giam_ts = dtFilter.Rows[0]["ngay_giam_ts"];

            dtInfo.Rows[0]["nam"] = nYear;
            dtInfo.Rows[0]["ky"] = nMonth;
            dtInfo.Rows[0]["ky_bc"] = string.Format("NĂM: {0}", nYear);
            dtInfo.Rows[0]["ma_bpts"] = sMa_bpts;
            dtInfo.Rows[0]["ten_bpts"] = sTen_bpts;
            // The text is upper-cased after formatting. For code "BP01" and name "Xưởng" it gives
            // "BỘ PHẬN SỬ DỤNG: BP01 - XƯỞNG".
            dtInfo.Rows[0]["bo_phan"] = string.Format("Bộ phận sử dụng: {0} - {1}", sMa_bpts, sTen_bpts).ToUpper();
            dtInfo.Rows[0]["ngay_ms"] = string.Format("Ngày mở sổ:  {0:dd-MM-yyyy}", dtFilter.Rows[0]["ngay_ms"]);

            dtInfo.Rows[0]["ky_bc_eng"] = string.Format("YEAR: {0}", nYear);
            dtInfo.Rows[0]["ten_bpts_eng"] = sTen_bpts;
            dtInfo.Rows[0]["bo_phan_eng"] = string.Format("Using department: {0} - {1}", sMa_bpts, sTen_bpts_eng).ToUpper();
            dtInfo.Rows[0]["ngay_ms_eng"] = string.Format("Date opened:  {0:dd-MM-yyyy}", dtFilter.Rows[0]["ngay_ms"]);

            cmdQuery = new SqlCommand(astrStoreProc[0]);
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
            cmdQuery.Parameters.Add("@Ky", SqlDbType.Int).Value = nMonth;
            cmdQuery.Parameters.Add("@Ngay_giam_ts", SqlDbType.SmallDateTime).Value = pngay_giam_ts;
            cmdQuery.Parameters.Add("@Ma_bpcc", SqlDbType.VarChar).Value = pma_bpcc;
            // Starting from "1=1" lets each optional condition be appended with " AND ". For unit
            // "A1" the result is "1=1 AND ma_dvcs LIKE 'A1%'". Single quotes in the typed text are
            // doubled so it stays inside the quoted pattern.
            string sWhere = "1=1";
            if (!string.IsNullOrEmpty(loc.txtMa_dvcs.Text))
            {
                sWhere += " AND ma_dvcs LIKE '" + loc.txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";
            }

            // The grid filter is appended only when it is non-empty and not the bare "1=1".
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && !loc.AdvanceFilter.Equals("1=1")) sWhere += " AND " + loc.AdvanceFilter;
            if (sWhere.Length > 0) cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = sWhere;
            // @group receives the detail level as text and is also the value the column loop below
            // switches on.
            cmdQuery.Parameters.Add("@group", SqlDbType.Int).Value = loc.txtdetail.Value.ToString();
            dsFaSots1 = SysObj.ExcuteReader(cmdQuery);
            // If the procedure returns no tables, nothing is shown and any open browse keeps its
            // old data.
            if (dsFaSots1 == null || dsFaSots1.Tables.Count == 0) return;

            // The column spec comes from Vbrowse or Ebrowse according to the language, with
            // variant 1 or 2 chosen by nMau_bc. Parts are separated by '|', and only the first
            // part is used.
            if (M_LAN.Equals("V")) if (nMau_bc == 0) sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()); else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray()); else if (nMau_bc == 0) sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray()); else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string sFieldString = sFieldArrays[0];
            string[] sArrayFields;
            string[] sArr;
            sArrayFields = (sFieldString).Split(";".ToCharArray());
            for (int i = 0; i < sArrayFields.Length; i++)
            {

                // Each field entry has the form "name:…". At detail level 0 the voucher and
                // reduction columns are marked "aaa" so they drop out below.
                sArr = sArrayFields[i].Split(":".ToCharArray());
                switch (loc.txtdetail.Value.ToString())
                {
                    case "0":
                        if (sArrayFields[i].StartsWith("ma_cc:") || sArrayFields[i].StartsWith("so_ct:") || sArrayFields[i].StartsWith("ngay_ct:") || sArrayFields[i].StartsWith("so_ct_giam:") || sArrayFields[i].StartsWith("ngay_giam:") || sArrayFields[i].StartsWith("ly_do_giam:"))
                        {
                            sArrayFields[i] = "aaa";
                        }
                        break;
                }
            }
            // Removes the marked entries. For example, "ten_cc:X;ma_cc:Y;so_ct:Z" becomes
            // "ten_cc:X;aaa;aaa" after marking, then "ten_cc:X" after both replacements.
            sFieldString = string.Join(";", sArrayFields).Replace(";aaa", "").Replace("aaa", "");

            // The first call builds the browse, wires the keys and shows it modally. Later calls,
            // made after Ctrl+L has cleared IsFirstLoad, rebuild the layout on the existing grid
            // and reset its data, summaries and active record, because the column list may differ
            // with the detail level.
            if (IsFirstLoad)
            {
                // Load Browse
                oBrowse = new FormBrowse(SysObj, dsFaSots1.Tables[0].DefaultView, sFieldString);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7); 
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw); oBrowse.frmBrw.EscToClose = true;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString().Trim());
                oBrowse.frmBrw.LanguageID = "FaSots1_1";
                oBrowse.ShowDialog();
            }
            else
            {
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                FieldLayout layout = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, sFieldString, dsFaSots1.Tables[0]);
                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(layout);

                oBrowse.frmBrw.oBrowse.DataSource = dsFaSots1.Tables[0].DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
        }

        #endregion

        #region Event Handlers

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Clearing IsFirstLoad makes the form's next OK refresh this browse instead of
            // creating another.
            loc.IsFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.txtYear.Focus();
            // Closing is cancelled and the form only hidden, so the static loc stays usable for
            // later reopening.
            loc.Closing += (ss, ee) => { ee.Cancel = true; loc.Visibility = Visibility.Hidden; };
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager reportManager = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());

            DataSet dtHeader = new DataSet();
            // The report gets copies of the header table and the result table, so the grid's data
            // is not touched. DSCopyWithFilter then works on the "Table" entry using the grid.
            dtHeader.Tables.Add(dtInfo.Copy());
            dtHeader.Tables.Add(dsFaSots1.Tables[0].Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dtHeader, "Table");

            reportManager.Preview(dtHeader);
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int index = 0;
            // Remembers the selected row so it can be reselected after the data reloads.
            if (oBrowse.ActiveRecord != null) index = oBrowse.ActiveRecord.Index;

            dsFaSots1 = SysObj.ExcuteReader(cmdQuery);
            if (dsFaSots1 == null || dsFaSots1.Tables.Count == 0) return;

            oBrowse.DataGrid.DataSource = dsFaSots1.Tables[0].DefaultView;

            // Row 0 is the default anyway, so the row is reselected only when the index is above 0
            // and still within the new row count.
            if (index > 0 && oBrowse.DataGrid.Records.Count > 0 && oBrowse.DataGrid.Records.Count > index) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
        }

        #endregion
    }
}
