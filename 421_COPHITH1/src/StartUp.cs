/*
 * Drives a two-level report screen. Run loads the command row and options, then shows the FrmLoc
 * search dialog. CallGridVouchers, called directly or through QueryData on first load, runs the
 * first stored procedure named in store_proc, builds the three report tables in DataSourceReport
 * and opens a read-only grid over tbPH. Grid keys do the rest: F5 runs the second procedure for
 * the selected row and shows a detail grid, F11 regroups tbPH through an options dialog, Ctrl+R
 * reruns the saved query and F7 previews the report. All state sits in static fields, so
 * CallGridVouchers must run before any handler, since the handlers read the command, filters and
 * tbPH it leaves behind.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using JalroTra;
using SmErrorLib;
using System.Collections.Generic;
using SmReport;
using LorlaNor.SM.FormBrowse;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter.Events;

namespace COPHITH1
{
    /// <summary>
    /// Run overrides StartupBase.Run; every other member works on the shared static fields below
    /// rather than on instance state.
    /// </summary>
    class StartUp : StartupBase
    {

        /// <summary>
        /// Search dialog opened by Run; Ctrl+R reads its current inputs, and CallGridVouchers
        /// closes it once the main grid is dismissed.
        /// </summary>
        public static FrmLoc _frmSearch;
        /// <summary>
        /// Main grid over tbPH.DefaultView, created anew by each CallGridVouchers call and then
        /// reused by F11, F5 and refresh.
        /// </summary>
        public static FormBrowse oBrowse = null;
        /// <summary>
        /// Detail grid for the row chosen with F5; IsVisibilityFieldsForDetail works on this
        /// instance.
        /// </summary>
        public static FormBrowse _formDetail=null;

        /// <summary>
        /// Data for the F7 preview: after CallGridVouchers it holds tbInfo (header labels and
        /// dates), a snapshot of the grouped result, and tbSum (grand totals), in that order.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Group names read from dmnhphi, loaded on the first confirmed F11 and reused afterwards;
        /// null until then.
        /// </summary>
        public static DataTable DtGroupInfo = null;
        /// <summary>
        /// Last choices confirmed in the F11 dialog, handed back to it so the dialog opens with
        /// them.
        /// </summary>
        public static DataTable GroupSelected = null;
        /// <summary>
        /// Semicolon-separated amount columns passed to InsertListGroup on every regrouping.
        /// </summary>
        static string SumFields = "ps_no;ps_co;ps_no_nt;ps_co_nt;ps;ps_nt";        
		/// <summary>
		/// Account filters of the last CallGridVouchers call, kept for Ctrl+R and F5.
		/// </summary>
		public static string Tk = string.Empty;
        public static string Tk_du = string.Empty;
        public static string Tk_KoGT = string.Empty;
        /// <summary>
        /// Dates of the last query as yyyyMMdd text (four-digit year, then two-digit month and
        /// day); F5 sends them to the detail procedure.
        /// </summary>
        public static string StartDate = string.Empty;
        public static string EndDate = string.Empty;
        public static string _Ma_dvcs = string.Empty;        
        public static int NoCo = 1;
        public static string Condition = string.Empty;
        /// <summary>
        /// Command row for this menu: supplies title/title2, store_proc, parameter, rep_file and
        /// the Vbrowse/Ebrowse layout strings.
        /// </summary>
        public static DataRow CommandInfo;
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;
        
		public static int _nhom_tk_du;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        /// <summary>
        /// -1 until CallGridVouchers sets 1 (KindReport true) or 2 (false); picks the layout set,
        /// the report style and which columns are hidden.
        /// </summary>
        static int KindStyleReport = -1;
        private static DataTable detailTable;
        /// <summary>
        /// Main query command, built in CallGridVouchers and rerun unchanged by the Ctrl+R refresh.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Current result rows; the grid view, F11 regrouping, refresh and the totals all work on
        /// this one table.
        /// </summary>
        private static DataTable tbPH;
        /// <summary>
        /// Loads the command row and option values, then shows the search dialog modally; the rest
        /// of the screen is reached from that dialog.
        /// </summary>
        public override void Run()
        {
            Namespace = "COPHITH1";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // Without a command row nothing below can work, so the user is told and the
                // application shuts down unless the process is named ZalnoVel.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(1235, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false) System.Windows.Application.Current.Shutdown();
                    return;
                }

				// Convert.ToInt16 throws on empty or non-numeric text; the catch below then logs
				// it and the search dialog never opens.
				_nhom_tk_du = Convert.ToInt16(CommandInfo["parameter"].ToString());
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
                M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
                M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString());
                // Modal: returns only when the search dialog closes, after which the application
                // shuts down the same way as above.
                _frmSearch.ShowDialog();
                if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false) System.Windows.Application.Current.Shutdown();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        #region[CallGridVouchers]
        /// <summary>
        /// Runs the main query for the given filters and opens the grid. StartDate and EndDate must
        /// be boxed DateTime values, since they are cast directly for the header row. Blocks until
        /// the grid is closed.
        /// </summary>
        public static void CallGridVouchers(string tk, string tkDu, string tkKoGT, int noCo, string ten_tk, string ma_dvcs, object StartDate, object EndDate, string AdvFilter, bool KindReport)
        {
            try
            {
                Tk = tk;
                Tk_du = tkDu;
                Tk_KoGT = tkKoGT;
                KindStyleReport = KindReport ? 1 : 2;
                NoCo = noCo;
                _Ma_dvcs = ma_dvcs;
                Condition = AdvFilter;
                // Emptied first so a new query never mixes with tables left from an earlier one.
                DataSourceReport.Tables.Clear();
                DataTable dtMayMocIn = new DataTable("tbInfo");
                dtMayMocIn.Columns.Add("StartDateTime");
                dtMayMocIn.Columns.Add("EndDateTime");
                dtMayMocIn.Columns.Add("tk");
                dtMayMocIn.Columns.Add("ten_tk");
                dtMayMocIn.Columns.Add("NOCO");
                dtMayMocIn.Columns.Add("LabelPS");
                dtMayMocIn.Columns.Add("LabelPSNT");
                dtMayMocIn.Columns.Add("LabelPS2");
                dtMayMocIn.Columns.Add("LabelPSNT2");
                // Single header row: dates shown as dd-MM-yyyy here but sent to SQL as yyyyMMdd
                // below; the four label columns start empty and are filled once NoCo is checked.
                dtMayMocIn.Rows.Add(string.Format("{0:dd-MM-yyyy}", (DateTime)StartDate), string.Format("{0:dd-MM-yyyy}", (DateTime)EndDate), tk, ten_tk, noCo, "", "","","");

                cmd = new SqlCommand();

                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);

                // store_proc holds two procedure names separated by '|', e.g. "procA|procB"; index
                // 0 is this summary query, index 1 the F5 detail query.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Tk,@TkDu,@TkKoGT,@Condition,@NoCo, @Nhom_tk_du";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@TkDu", SqlDbType.VarChar).Value = tkDu;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                // The filter goes to the procedure as text; with AdvFilter "x=1" and ma_dvcs "A'B"
                // it becomes " AND 1=1 AND x=1 And ma_dvcs like 'A''B%'", so the unit code matches
                // as a prefix with its quotes doubled.
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter + " And ma_dvcs like '" + EscapeQuotes(_Ma_dvcs) + "%'";
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
				cmd.Parameters.Add("@Nhom_tk_du", SqlDbType.Int).Value = _nhom_tk_du;
                // Only the first result table is used.
                DataSet DS = SysObj.ExcuteReader(cmd);
                tbPH = DS.Tables[0];
                DataTable Data = tbPH;
                // Header labels follow the side reported on: 1 gives the debit texts, any other
                // value the credit texts, in both languages.
                if (NoCo == 1)
                {
                    dtMayMocIn.Rows[0]["LabelPS"] = "PHÁT SINH NỢ";
                    dtMayMocIn.Rows[0]["LabelPSNT"] = "PHÁT SINH NỢ N.TỆ";
                    dtMayMocIn.Rows[0]["LabelPS2"] = "DEBIT ARISING AMOUNT";
                    dtMayMocIn.Rows[0]["LabelPSNT2"] = "FC DEBIT ARISING AMOUNT";
                }
                else
                {
                    dtMayMocIn.Rows[0]["LabelPS"] = "PHÁT SINH CÓ";
                    dtMayMocIn.Rows[0]["LabelPSNT"] = "PHÁT SINH CÓ N.TỆ";
                    dtMayMocIn.Rows[0]["LabelPS2"] = "CREDIT ARISING AMOUNT";
                    dtMayMocIn.Rows[0]["LabelPSNT2"] = "FC CREDIT ARISING AMOUNT";
                }
                DataSourceReport.Tables.Add(dtMayMocIn);

                // Groups tbPH by nh_phi with no extra group levels, ordering by ma_phi; on a first
                // run DtGroupInfo can still be null, because only F11 loads it.
                SysFunc.InsertListGroup(tbPH, DtGroupInfo, "nh_phi", "", "ten_phi;ten_phi2", "ma_phi", SumFields);
                // ToTable copies the view's current rows and keeps tbPH's table name, which F11
                // relies on to find and replace this snapshot.
                DataSourceReport.Tables.Add(tbPH.DefaultView.ToTable());


                // The grid binds to the live view, so later regrouping of tbPH shows up without
                // building a new browse.
                oBrowse = new FormBrowse(SysObj, tbPH.DefaultView, GetTableShow(KindStyleReport, noCo));
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);
                // Edits are turned off, so the grid is view-only.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString());

                // Clone copies only the schema, giving a totals table with the same columns as the
                // result but no rows.
                DataTable dt = tbPH.Clone();
                dt.TableName = "tbSum";
                DataRow dr = dt.NewRow();
                dt.Rows.Add(dr);
                // Each of the six amounts starts at 0 and adds every row through ToDec, so null or
                // non-numeric cells count as 0; rows of 10 and 2.5 give 12.5.
                dr["ps"] = dr["ps_nt"] = dr["ps_no"] = dr["ps_no_nt"] = dr["ps_co"] = dr["ps_co_nt"] = 0;
                foreach (DataRow dtrw in tbPH.Rows)
                {
                    dr["ps"] = (decimal)dr["ps"] + ToDec(dtrw["ps"]);
                    dr["ps_nt"] = (decimal)dr["ps_nt"] + ToDec(dtrw["ps_nt"]);
                    dr["ps_no"] = (decimal)dr["ps_no"] + ToDec(dtrw["ps_no"]);
                    dr["ps_no_nt"] = (decimal)dr["ps_no_nt"] + ToDec(dtrw["ps_no_nt"]);
                    dr["ps_co"] = (decimal)dr["ps_co"] + ToDec(dtrw["ps_co"]);
                    dr["ps_co_nt"] = (decimal)dr["ps_co_nt"] + ToDec(dtrw["ps_co_nt"]);
                }
                DataSourceReport.Tables.Add(dt);
                // Rows whose ftag is "1" get their own colour setting, black here.
                oBrowse.SetRowColorByTag("ftag", "1", Color.FromRgb(0, 0, 0), true);                

                oBrowse.frmBrw.LanguageID = "COPHITH1_1";

                // Blocks until the grid closes; then the application shuts down unless running as
                // ZalnoVel, and the search dialog is closed.
                oBrowse.ShowDialog();
                if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false) System.Windows.Application.Current.Shutdown();
                _frmSearch.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion [CallGridVouchers]

        #region F11_CLick
        /// <summary>
        /// Applies up to three grouping levels and a sort chosen in an options dialog to tbPH, then
        /// refreshes the grid and the report snapshot; tbSum is left as it was.
        /// </summary>
        static void oBrowse_F11(object sender, EventArgs e)
        {
            COPHITH1F10 Tuy_chon = new COPHITH1F10(GroupSelected);
            Tuy_chon.DisplayLanguage = M_LAN;
            LorlaNor.SysFunc.LoadIcon(Tuy_chon);
            Tuy_chon.Title = LorlaNor.SysFunc.Cat_Dau(Tuy_chon.Title);
            try
            {
                SqlCommand cmd;
                // ShowDialog returns a nullable bool; only an explicit false cancels here.
                if (Tuy_chon.ShowDialog() == false)
                    return;
                // Kept as its own copy for the next time the dialog opens.
                GroupSelected = Tuy_chon.DataOption.Copy();
                if (DtGroupInfo == null)
                {
                    // Group names are fetched once; later F11 presses reuse the cached table.
                    cmd = new SqlCommand("Select loai_nh, ma_nh, ten_nh, ten_nh2 from dmnhphi");
                    DtGroupInfo = SysObj.ExcuteReader(cmd).Tables[0];
                }


                string group = "";
                string sorxxx = "";

                int g1, g2, g3, so_sorxxx;
                g1 = g2 = g3 = so_sorxxx = 0;
                // Each group option that parses to a non-zero number is appended in order, e.g.
                // group1=2, group2=0, group3=5 gives "2;5"; text that fails to parse counts as 0
                // and is skipped.
                int.TryParse(Tuy_chon.DataOption.Rows[0]["group1"].ToString(), out g1);
                int.TryParse(Tuy_chon.DataOption.Rows[0]["group2"].ToString(), out g2);
                int.TryParse(Tuy_chon.DataOption.Rows[0]["group3"].ToString(), out g3);
                int.TryParse(Tuy_chon.DataOption.Rows[0]["sortby"].ToString(), out so_sorxxx);
                if (g1 != 0)
                    group += (group == "" ? "" : ";") + Tuy_chon.DataOption.Rows[0]["group1"].ToString();
                if (g2 != 0)
                    group += (group == "" ? "" : ";") + Tuy_chon.DataOption.Rows[0]["group2"].ToString();
                if (g3 != 0)
                    group += (group == "" ? "" : ";") + Tuy_chon.DataOption.Rows[0]["group3"].ToString();

                // 0 sorts by the name column of the current language, 1 by ma_phi; any other value
                // leaves the sort empty.
                switch (so_sorxxx)
                {

                    case 0:
                        sorxxx = M_LAN == "V" ? "ten_phi" : "ten_phi2";
                        break;
                    case 1:
                        sorxxx = "ma_phi";
                        break;
                }


                LorlaNor.SysFunc.InsertListGroup(tbPH, DtGroupInfo, "nh_phi", group, "ten_phi;ten_phi2", sorxxx, SumFields);
                
                // Found by name because ToTable kept tbPH's name; the new snapshot is added after
                // tbSum, so the table order becomes tbInfo, tbSum, data.
                DataSourceReport.Tables.Remove(tbPH.TableName);
                DataTable tb = tbPH.DefaultView.ToTable();
                DataSourceReport.Tables.Add(tb);
                // Rebinding to the view shows the regrouped rows in the open grid.
                oBrowse.frmBrw.oBrowse.DataSource = tbPH.DefaultView;

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion F11_CLick
        #region[QueryData]
        /// <summary>
        /// On first load, runs the full setup in CallGridVouchers. Otherwise reruns the saved cmd,
        /// so the result keeps the filters of the first query, and of the arguments only noCo is
        /// read, for the labels.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string tk, string tkDu, string tkKoGT, int noCo, string ten_tk, string ma_dvcs, object StartDate, object EndDate, string AdvFilter, bool KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(tk, tkDu, tkKoGT, noCo, ten_tk, ma_dvcs, StartDate, EndDate, AdvFilter, KindReport);
                }
                else
                {
                    // Copied before the set is cleared, keeping the dates and names from the first
                    // query; only the LabelPS and LabelPSNT columns are rewritten below.
                    DataTable dtMayMocIn = DataSourceReport.Tables["tbInfo"].Copy();
                    DataSet DS = SysObj.ExcuteReader(cmd);
                    tbPH = DS.Tables[0];
                    DataTable Data = tbPH.Copy();

                    if (noCo == 1)
                    {
                        Data.Columns["Ps_no"].ColumnName = "PS";
                        Data.Columns["Ps_no_nt"].ColumnName = "PS_NT";
                        dtMayMocIn.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ" : "DEBT INCURRED";
                        dtMayMocIn.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ NT" : "FOREIGN CURRENCY DEBT ARISES";
                    }
                    else
                    {
                        Data.Columns["Ps_co"].ColumnName = "PS";
                        Data.Columns["Ps_co_nt"].ColumnName = "PS_NT";
                        dtMayMocIn.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ" : "ARISING";
                        dtMayMocIn.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ NT" : "INCURRED IN FOREIGN CURRED";
                    }

                    // tbSum is detached and held so it can be refilled and re-added last, keeping
                    // the tbInfo, data, tbSum order.
                    DataTable dt = DataSourceReport.Tables["tbSum"];
                    DataSourceReport.Tables.Remove(dt);
                    DataSourceReport.Tables.Clear();
                    DataSourceReport.Tables.Add(dtMayMocIn);
                    // Regrouping uses the default levels and ma_phi sort, so any F11 grouping is
                    // replaced while GroupSelected still holds the dialog's old choices.
                    SysFunc.InsertListGroup(tbPH, DtGroupInfo, "nh_phi", "", "ten_phi;ten_phi2", "ma_phi", SumFields);
                    DataSourceReport.Tables.Add(tbPH.DefaultView.ToTable());
                    oBrowse.frmBrw.oBrowse.DataSource = tbPH.DefaultView;
                    DataSourceReport.Tables.Add(dt);


                    DataRow dr = dt.Rows[0];
                    // The same totals row is reset and summed again exactly as in
                    // CallGridVouchers.
                    dr["ps"] = dr["ps_nt"] = dr["ps_no"] = dr["ps_no_nt"] = dr["ps_co"] = dr["ps_co_nt"] = 0;
                    foreach (DataRow dtrw in tbPH.Rows)
                    {
                        dr["ps"] = (decimal)dr["ps"] + ToDec(dtrw["ps"]);
                        dr["ps_nt"] = (decimal)dr["ps_nt"] + ToDec(dtrw["ps_nt"]);
                        dr["ps_no"] = (decimal)dr["ps_no"] + ToDec(dtrw["ps_no"]);
                        dr["ps_no_nt"] = (decimal)dr["ps_no_nt"] + ToDec(dtrw["ps_no_nt"]);
                        dr["ps_co"] = (decimal)dr["ps_co"] + ToDec(dtrw["ps_co"]);
                        dr["ps_co_nt"] = (decimal)dr["ps_co_nt"] + ToDec(dtrw["ps_co_nt"]);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion[QueryData]

        #region oBrowse_CTRL_R
        /// <summary>
        /// Refresh key. Because isFirstLoad is false, the saved command is rerun; the search-form
        /// values passed here reach QueryData, but that branch reads only NoCo from them.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            QueryData(false, Tk, Tk_du, Tk_KoGT, NoCo, _frmSearch.lblNameAccount.Text, _frmSearch.txtMaDVCS.Text, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.GetAdvFilter(), KindStyleReport == 1 ? true : false);
        }
        #endregion oBrowse_CTRL_R

        #region oBrowse_F5
        /// <summary>
        /// Drill-down key: runs the second procedure for the fee code and account of the selected
        /// row and shows the result in a separate read-only grid.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Group or summary rows have no single fee code, so only a real data record opens
                // the detail.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;
                string ma_phi = oBrowse.ActiveRecord.Cells["ma_phi"].Value.ToString().Trim();
                string ten_phi;
                if (M_LAN != "V")
                    ten_phi = oBrowse.ActiveRecord.Cells["ten_phi2"].Value.ToString().Trim();
                else
                    ten_phi = oBrowse.ActiveRecord.Cells["ten_phi"].Value.ToString().Trim();

                string tk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();

                // tk_du is taken from the row only when _nhom_tk_du is 1; otherwise an empty
                // string is sent.
                string tk_du = "";
				if (_nhom_tk_du == 1)
                    tk_du = oBrowse.ActiveRecord.Cells["tk_du"].Value.ToString().Trim();
                // No detail query is run for a row missing its code or account.
                if (string.IsNullOrEmpty(ma_phi) || string.IsNullOrEmpty(tk))
                    return;

                // This local cmd hides the static field, so the saved main query used by Ctrl+R
                // stays untouched.
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate, @EndDate,@MaPhi, @TenPhi, @Tk, @TkDu, @Condition, @NoCo, @Nhom_tk_du";
                // StartDate and EndDate here are the yyyyMMdd strings saved by CallGridVouchers.
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.VarChar).Value = EndDate;
                cmd.Parameters.Add("@MaPhi", System.Data.SqlDbType.VarChar).Value = ma_phi;
                cmd.Parameters.Add("@TenPhi", System.Data.SqlDbType.NVarChar).Value = ten_phi.Trim();
                cmd.Parameters.Add("@Tk", System.Data.SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@TkDu", System.Data.SqlDbType.VarChar).Value = tk_du;
                // Same filter shape as the main query, built from the saved Condition and unit
                // code.
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + Condition + " And ma_dvcs like '" + EscapeQuotes(_Ma_dvcs) + "%'";
                cmd.Parameters.Add("@NoCo", System.Data.SqlDbType.Int).Value = NoCo;
				cmd.Parameters.Add("@Nhom_tk_du", SqlDbType.Int).Value = _nhom_tk_du;
                DataSet DS = SysObj.ExcuteReader(cmd);
                // Copied so the detail grid has its own rows apart from the returned DataSet.
                DataTable dtDetail = DS.Tables[0].Copy();
                _formDetail = new FormBrowse(SysObj, dtDetail.DefaultView, GetTable4DetailShow(KindStyleReport, NoCo));
                // Only Esc is wired for the detail grid, and it closes that grid.
                _formDetail.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // Title joins code and name, e.g. "Details of " + code + " - " + name in English.
                _formDetail.frmBrw.Title = (M_LAN.Equals("V") ? "Chi tiet ps cua " : "Details of ") + ma_phi + " - " + SysFunc.Cat_Dau(ten_phi);
                _formDetail.frmBrw.LanguageID = "COPHITH1_2";
                _formDetail.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }
        #endregion[oBrowse_F5]

        #region oBrowse_Esc
        /// <summary>
        /// Closes the window of whichever browse raised the key, so one handler serves any grid it
        /// is attached to.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }
        #endregion oBrowse_Esc

        #region oBrowse_F7
        /// <summary>
        /// Previews the report file named in rep_file from the tables in DataSourceReport;
        /// KindStyleReport picks the report style.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oReport = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            oReport.Preview(DataSourceReport);
        }
        #endregion[oBrowse_F7]
        #region LayOut
        /// <summary>
        /// Picks the main grid layout from '|'-separated strings: language V uses Vbrowse1/2, any
        /// other Ebrowse1/2, by KindReport 1 or 2. Even positions hold main layouts: NoCo 0 takes
        /// index 0, 1 takes index 2, anything else index 4, so "a|b|c|d|e|f" with NoCo 1 gives "c".
        /// Other KindReport values return an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport, int NoCo)
        {
            string Layout = string.Empty;
            // Language comes from the live option, not from the M_LAN field.
            string language = SysObj.GetOption("M_LAN").ToString().ToUpper();
            string[] LayoutArray;
            switch (language)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            LayoutArray = CommandInfo["Vbrowse1"].ToString().Split('|');
                            // A string with one segment leaves Layout empty; the else chain below
                            // belongs to the inner if.
                            if (LayoutArray.Length > 1)
                                if (NoCo == 0)
                                    Layout = LayoutArray[0];
                                else if (NoCo == 1)
                                    Layout = LayoutArray[2];
                                else
                                    Layout = LayoutArray[4];
                            break;
                        case 2:
                            LayoutArray = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (LayoutArray.Length > 1)
                                if (NoCo == 0)
                                    Layout = LayoutArray[0];
                                else if (NoCo == 1)
                                    Layout = LayoutArray[2];
                                else
                                    Layout = LayoutArray[4];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            LayoutArray = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (LayoutArray.Length > 1)
                                if (NoCo == 0)
                                    Layout = LayoutArray[0];
                                else if (NoCo == 1)
                                    Layout = LayoutArray[2];
                                else
                                    Layout = LayoutArray[4];
                            break;
                        case 2:
                            LayoutArray = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (LayoutArray.Length > 1)
                                if (NoCo == 0)
                                    Layout = LayoutArray[0];
                                else if (NoCo == 1)
                                    Layout = LayoutArray[2];
                                else
                                    Layout = LayoutArray[4];
                            break;
                    }
                    break;
            }
            return Layout;
        }

        /// <summary>
        /// Same lookup as GetTableShow but at the odd positions 1, 3 and 5, for the detail grid;
        /// "a|b|c|d|e|f" with NoCo 1 gives "d". Unknown KindReport values return an empty string.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport, int NoCo)
        {
            string Layout = string.Empty;
            // Uses the M_LAN field, unlike GetTableShow.
            string language = M_LAN.ToUpper();
            string[] LayoutArray;
            switch (language)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            LayoutArray = CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (NoCo == 0)
                                Layout = LayoutArray[1];
                            else if (NoCo == 1)
                                Layout = LayoutArray[3];
                            else
                                Layout = LayoutArray[5];
                            break;
                        case 2:
                            LayoutArray = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (NoCo == 0)
                                Layout = LayoutArray[1];
                            else if (NoCo == 1)
                                Layout = LayoutArray[3];
                            else
                                Layout = LayoutArray[5];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            LayoutArray = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (LayoutArray.Length > 1)
                                if (NoCo == 0)
                                    Layout = LayoutArray[1];
                                else if (NoCo == 1)
                                    Layout = LayoutArray[3];
                                else
                                    Layout = LayoutArray[5];
                            break;
                        case 2:
                            LayoutArray = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (LayoutArray.Length > 1)
                                if (NoCo == 0)
                                    Layout = LayoutArray[1];
                                else if (NoCo == 1)
                                    Layout = LayoutArray[3];
                                else
                                    Layout = LayoutArray[5];
                            break;
                    }
                    break;
            }
            return Layout;
        }
        #endregion LayOut

        /// <summary>
        /// Hides the main grid's columns for the side not reported on: NoCo 1 hides ps_co,
        /// otherwise ps_no; when KindStyleReport is not 1 the matching _nt column is hidden too.
        /// oBrowse must exist and its first field layout must hold these fields.
        /// </summary>
        public static void IsVisibilityFields()
        {
            if (KindStyleReport == 1)
            {
                if (NoCo == 1)
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Visibility = System.Windows.Visibility.Hidden;
                    // Zero max width also gives up the hidden column's space.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Visibility = System.Windows.Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Settings.CellMaxWidth = 0;
                }

            }
            else
            {
                if (NoCo == 1)
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Visibility = System.Windows.Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co_nt"].Visibility = System.Windows.Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Settings.CellMaxWidth = 0;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co_nt"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Visibility = System.Windows.Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no_nt"].Visibility = System.Windows.Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Settings.CellMaxWidth = 0;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no_nt"].Settings.CellMaxWidth = 0;
                }
            }
        }

        /// <summary>
        /// Same rules as IsVisibilityFields applied to the F5 detail grid, so _formDetail must
        /// already exist.
        /// </summary>
        public static void IsVisibilityFieldsForDetail()
        {
            if (KindStyleReport == 1)
            {
                if (NoCo == 1)
                {
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Visibility = System.Windows.Visibility.Hidden;
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Visibility = System.Windows.Visibility.Hidden;
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Settings.CellMaxWidth = 0;
                }

            }
            else
            {
                if (NoCo == 1)
                {
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Visibility = System.Windows.Visibility.Hidden;
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co_nt"].Visibility = System.Windows.Visibility.Hidden;
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Settings.CellMaxWidth = 0;
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co_nt"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Visibility = System.Windows.Visibility.Hidden;
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no_nt"].Visibility = System.Windows.Visibility.Hidden;
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Settings.CellMaxWidth = 0;
                    _formDetail.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no_nt"].Settings.CellMaxWidth = 0;
                }
            }
        }

        /// <summary>
        /// Null gives 0; DBNull turns into empty text, which fails to parse and also gives 0.
        /// Parsing follows the current culture, e.g. "12.5" gives 12.5 only where '.' is the
        /// decimal separator.
        /// </summary>
        static decimal ToDec(object value)
        {
            decimal kq = 0;
            if (value != null) decimal.TryParse(value.ToString(), out kq);
            return kq;
        }

        /// <summary>
        /// Doubles each single quote so the unit code stays inside its quoted LIKE literal, e.g.
        /// "A'B" becomes "A''B"; null comes back as null.
        /// </summary>
        static string EscapeQuotes(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
