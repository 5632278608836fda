/*
 * Runs an account report module: Run calls Show, which loads options and the command row for the
 * current menu id, shows a filter dialog, runs the stored procedure named in that row and opens a
 * grid of its first result table, with totals taken from the second. Key handlers on that grid
 * open more grids. Ctrl+F5, or the added toolbar button, lists detail lines for the selected
 * account. F5 groups that account's lines by tk_du, and F5 inside that grid lists the lines for
 * one tk_du. Ctrl+R reruns the saved query and F7 previews a report. The handlers share static
 * state set in Show (dates, account, layouts, query command and dataset), so Show must finish its
 * filter step before any handler can run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using JalroTra;
using SmReport;
using LorlaNor.SM.FormBrowse;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows;
using LorlaNor;

namespace GLCD2
{
    /// <summary>
    /// Keeps the run's state in static fields so the key handlers wired in Show can reach the
    /// query, the dataset and the dates of the current run; the browse windows and the filter
    /// dialog are held in instance fields.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Result of the report procedure. Table 0 feeds the main grid, row 0 of table 1 supplies
        /// the summary totals, and Show appends dtFilter after them. Ctrl+R replaces it with a
        /// fresh result and carries the appended tables over.
        /// </summary>
        private static DataSet dsGlcd2;
        /// <summary>
        /// Settings row for the menu id. Show reads parameter, store_proc, bar/bar2,
        /// Vbrowse/Ebrowse and rep_file from it, and F7 reads rep_file. When it is null or has no
        /// items, Show shows nothing.
        /// </summary>
        private static DataRow drCommandInfo = null;
        /// <summary>
        /// Overwritten at the start of Show from the M_MA_NT0 option; the same option is also
        /// copied into M_ma_nt0.
        /// </summary>
        public static string Ma_nt0 = "VND";
        /// <summary>
        /// Header data for the F7 report: the chosen account, its two names and the date range.
        /// Show never fills the ma_dvcs column, so it stays DBNull.
        /// </summary>
        private static DataTable dtInfo;
        /// <summary>
        /// Bound as the filter dialog's DataContext with one row of defaults, then appended to
        /// dsGlcd2 as its last table.
        /// </summary>
        private static DataTable dtFilter;
        /// <summary>
        /// Report form picked in the dialog. 0 selects the Vbrowse1/Ebrowse1 layouts; any other
        /// value selects the ...2 set.
        /// </summary>
        private static int nMau = 0;
        /// <summary>
        /// Trimmed and upper-cased parameter column of the command row; the value DU_NO selects
        /// frmLocNo as the filter dialog.
        /// </summary>
        public static string Para = "";
        /// <summary>
        /// Main grid; the Ctrl+R and F7 handlers read its active record and data.
        /// </summary>
        private FormBrowse oBrowse;
        /// <summary>
        /// Grid opened by Ctrl+F5 or the Detail toolbar button; each press replaces it with a new
        /// one.
        /// </summary>
        private FormBrowse detailCtrlF5;
        /// <summary>
        /// Grid opened by F5; detailF5_F5 reads its active row.
        /// </summary>
        private FormBrowse detailF5;
        /// <summary>
        /// Pipe-separated layouts from the command row. Index 0 is the main grid (index 4 when
        /// No_co is "3"), 1 the Ctrl+F5 grid, 2 the F5 grid and 3 the grid opened by F5 inside the
        /// F5 grid. The handlers index it directly, so the string must hold that many parts.
        /// </summary>
        private static string[] sFieldArrays;
        /// <summary>
        /// Report dates. They first come from the system variables M_NGAY_CT1/M_NGAY_CT2 and are
        /// then replaced by the dialog's dates. The detail queries write them into the SQL text as
        /// yyyyMMdd.
        /// </summary>
        private static DateTime _ngay_ct1;
        private static DateTime _ngay_ct2;
        /// <summary>
        /// Number format strings read from options. The detail grids format their balance summaries
        /// with sIp_tien and sIp_tien_nt.
        /// </summary>
        private static string sIp_gia;
        private static string sIp_gia_nt;
        private static string sIp_tien;
        private static string sIp_tien_nt;
        private static string sIp_sl;
        private static string sNum_separator;
        /// <summary>
        /// Account prefix typed in the dialog. When it is empty, no tk clause is added to the main
        /// query.
        /// </summary>
        private static string _tk;
        private static string _tk_ct;

        /// <summary>
        /// Stored-procedure command built once in Show. Ctrl+R runs it again unchanged, so every
        /// refresh uses the dates and filter from the first dialog.
        /// </summary>
        private static SqlCommand cmdQuery;

        /// <summary>
        /// Read from M_NGAY_KY1 inside the try block of Show. If an earlier read in that block
        /// fails, it is never set.
        /// </summary>
        public static DateTime M_ngay_ct0;

        public static string M_ma_nt0;


        /// <summary>
        /// Format strings for local and _nt amounts in the main grid totals. They are set at the
        /// start of Show and stay empty until then.
        /// </summary>
        public static string M_IP_TIEN_NT = string.Empty;
        public static string M_IP_TIEN = string.Empty;

        /// <summary>
        /// Filter dialog. It stays referenced after closing because the handlers read its M_MA_DVCS
        /// value for their queries.
        /// </summary>
        private SmReport.FormFilter loc;

        /// <summary>
        /// Host entry point: sets the namespace, then runs Show for the menu id held by the base
        /// class.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "GLCD2";
            this.Show(StartupBase.Menu_Id);
        }

        /// <summary>
        /// Drives one report run. It blocks on the filter dialog, then on the main grid, and after
        /// the grid closes it shuts the application down unless the process is ZalnoVel. The other
        /// exits (no command row, cancelled dialog, empty result) follow the same host rule.
        /// </summary>
        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            // The options are read before the command row is checked, so they are set even when
            // Show returns early.
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

            if (!(drCommandInfo == null || drCommandInfo.ItemArray.Length == 0 ))
            {
                //Lay tham so truyen vao
                Para = drCommandInfo["parameter"].ToString().Trim().ToUpper();

                // Six columns, but Show only ever fills the first five.
                dtInfo = new DataTable("tblInfo");
                dtInfo.Columns.Add(new DataColumn("tk", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ten_tk", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ten_tk2", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
                dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
                dtInfo.Columns.Add(new DataColumn("ma_dvcs", typeof(string)));

                try
                {
                    // Any exception in these reads is swallowed. Fields read before the failing
                    // call keep their new values and the rest keep what they held; for example, a
                    // failed M_NGAY_CT1 cast leaves _ngay_ct1 at DateTime.MinValue on a first run.
                    _ngay_ct1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
                    _ngay_ct2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");
                    sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                    sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                    sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                    sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                    sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                    sIp_sl = (string)SysObj.GetOption("M_IP_SL");
                    M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                }
                catch (Exception ) { }

                #region Dialog bridge

                dtFilter = new DataTable("Filter");
                dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
                dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });
                dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("tk", typeof(string)) });
                // Values follow the column order ngay_ct1, ngay_ct2, mau_bc, tk: the period dates,
                // form 1 and an empty account. These are the defaults the dialog binds to.
                dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2, 1, "");

				//Kiem tra lua chon
                if (Para == "DU_NO")
					loc = new frmLocNo();
                else
					loc = new frmLoc();

                // Both dialog classes are used through SmReport.FormFilter and the IFilter
                // interface; the data context and system object are set before the dialog is
                // shown.
                loc.DataContext = dtFilter;
                loc.BindingSysObj = StartupBase.SysObj;
                // M_LAN "V" takes the title from the bar column and any other language from bar2;
                // the main grid's title makes the same choice.
                loc.Title = SysFunc.Cat_Dau(drCommandInfo[StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                SysFunc.LoadIcon(loc);

                // A result of false or null (cancelled or closed) ends the module. Inside the
                // ZalnoVel host process it only returns; run on its own, it shuts the application
                // down.
                if ((loc as IFilter).ShowDialog() != true)
                {
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                else
                {
                    // These casts expect the dialog's M_NGAY_CT1 and M_NGAY_CT2 to hold DateTime
                    // values.
                    _ngay_ct1 = (DateTime)loc.M_NGAY_CT1;
                    _ngay_ct2 = (DateTime)loc.M_NGAY_CT2;
                    _tk = loc.M_TK.ToString();
                    // Five values fill the first five columns of dtInfo, so ma_dvcs gets no value.
                    dtInfo.Rows.Add(_tk, (loc as IFilter).Ten_tk, (loc as IFilter).Ten_tk2, _ngay_ct1, _ngay_ct2);

                    // Builds the @Advance text from three parts, joined with AND and with single
                    // quotes doubled: the dialog's filter (unless it is empty or "1=1"), a tk
                    // prefix and a ma_dvcs prefix. Example: the filter ma_kh='K1', _tk 131 and
                    // ma_dvcs A give ma_kh='K1' AND tk LIKE '131%' AND ma_dvcs LIKE 'A%'.
                    string strFilter = "";
                    if ((loc as IFilter).AdvanceFilter != null && (loc as IFilter).AdvanceFilter.Length > 0 && 
                        (loc as IFilter).AdvanceFilter != "1=1")
                    {
                        strFilter = (loc as IFilter).AdvanceFilter;
                    }

                    //Loc theo tk
                    if (_tk.Length > 0)
                    {
                        if (strFilter.Length > 0)
                            strFilter += " AND tk LIKE '" + _tk.Replace("'", "''") + "%'";
                        else
                            strFilter += "tk LIKE '" + _tk.Replace("'", "''") + "%'";
                    }

                    //Loc theo dvcs
                    if (loc.M_MA_DVCS.ToString().Length > 0)
                    {
                        // When nothing precedes this clause, the text starts with a space, e.g. "
                        // ma_dvcs LIKE 'A%'".
                        strFilter = strFilter + (strFilter.Length > 0 ? " AND" : "") + " ma_dvcs LIKE '" + loc.M_MA_DVCS.ToString().Replace("'", "''") + "%'";
					}
                    // The procedure name comes from the command row. The dates are sent as
                    // smalldatetime and the No_co value as a single char.
                    cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
                    cmdQuery.CommandType = CommandType.StoredProcedure;
                    cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                    cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                    cmdQuery.Parameters.Add("@noco", SqlDbType.Char, 1).Value = (loc as IFilter).No_co;

                    cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = strFilter;
                    dsGlcd2 = StartupBase.SysObj.ExcuteReader(cmdQuery);

                    // Only the table count is checked here. The code below also reads
                    // Tables[1].Rows[0], so the procedure must return a second table with at least
                    // one row.
                    if (dsGlcd2 == null || dsGlcd2.Tables.Count == 0)
                    {
                        if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                            Application.Current.Shutdown();
                        return;
                    }
                    else
                    {
                        // dtFilter becomes the last table of the result; Ctrl+R moves such
                        // trailing tables into the refreshed dataset.
                        dsGlcd2.Tables.Add(dtFilter);
                        nMau = (int)loc.M_MAU_BC_NT;

                        // Four layout sources: language V or other, each with nMau 0 or not. For
                        // example, a run in another language with nMau 1 uses Ebrowse2.
                        if (StartupBase.M_LAN.Equals("V"))
                            if (nMau == 0)
                                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                            else
                                sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                        else
                            if (nMau == 0)
                                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                            else
                                sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

                        string fieldLayout = sFieldArrays[0];
                        // No_co "3" switches the main grid to the fifth layout part.
                        if ((loc as IFilter).No_co == "3")
                        {
                            fieldLayout = sFieldArrays[4];
                        }// *Sách NKCĐ theo TK

                        // Main display grid
                        oBrowse = new FormBrowse(StartupBase.SysObj, dsGlcd2.Tables[0].DefaultView, fieldLayout);

                        #region Tinh so du dau ky
                        // Each total comes from row 0 of the second table, and DecimalTryParse
                        // turns DBNull or unparsable text into 0. The label goes under tk, and
                        // each local/_nt pair is formatted with M_IP_TIEN and M_IP_TIEN_NT.
                        // oBrowse_CTRL_R repeats this block.
                        decimal duDk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["du_dk"]);
                        decimal duDk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["du_dk_nt"]);
                        decimal psNo = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["ps_no"]);
                        decimal psNo_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["ps_no_nt"]);
                        decimal psCo = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["ps_co"]);
                        decimal psCo_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["ps_co_nt"]);
                        decimal duCk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["du_ck"]);
                        decimal duCk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["du_ck_nt"]);
                        decimal noDk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["no_dk"]);
                        decimal noDk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["no_dk_nt"]);
                        decimal coDk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["co_dk"]);
                        decimal coDk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["co_dk_nt"]);
                        decimal noCk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["no_ck"]);
                        decimal noCk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["no_ck_nt"]);
                        decimal coCk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["co_ck"]);
                        decimal coCk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["co_ck_nt"]);
                        // The two arrays line up index by index, 17 names against 17 values. A
                        // field added to one array needs its value at the same position in the
                        // other.
                        oBrowse.AddValueSummary(new string[] { "tk", "du_dk", "du_dk_nt", "no_dk", "no_dk_nt", "co_dk", "co_dk_nt", "ps_no",
                            "ps_no_nt", "ps_co", "ps_co_nt", "du_ck", "du_ck_nt", "no_ck", "no_ck_nt", "co_ck", "co_ck_nt" }, new string[]{ StartupBase.M_LAN.Equals("V") ?"Tổng cộng:":"Total:",
                            DecimalTryParse(duDk).ToString(M_IP_TIEN), DecimalTryParse(duDk_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(noDk).ToString(M_IP_TIEN), DecimalTryParse(noDk_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(coDk).ToString(M_IP_TIEN), DecimalTryParse(coDk_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(psNo).ToString(M_IP_TIEN), DecimalTryParse(psNo_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(psCo).ToString(M_IP_TIEN), DecimalTryParse(psCo_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(duCk).ToString(M_IP_TIEN), DecimalTryParse(duCk_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(noCk).ToString(M_IP_TIEN), DecimalTryParse(noCk_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(coCk).ToString(M_IP_TIEN), DecimalTryParse(coCk_nt).ToString(M_IP_TIEN_NT) });
                        #endregion

                        // Ctrl+F5 uses the GridKeyUp_CTRL_R delegate type, the same type used for
                        // Ctrl+R.
                        oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
                        oBrowse.CTRL_F5 += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_F5);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

                        // The toolbar is changed only when tbReport is found. The added Detail
                        // button opens the same grid as Ctrl+F5.
                        object ob = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                        Debug.WriteLine(ob, "Toolbar");
                        if (ob != null)
                        {
                            ToolBar tb = ob as ToolBar;
                            ToolBarButton ctrl = new ToolBarButton();
                            ctrl.BorderBrush = Brushes.Transparent;
                            ctrl.Text = StartupBase.M_LAN.Equals("V") ? "Chi tiết" : "Detail";
                            ctrl.ToolTip = "Ctrl+F5";
                            ctrl.ImagePath = "Images\\View.png";
                            ctrl.Click += new RoutedEventHandler(ctrlF5Button_Click);

                            // Inserting at position 3 leaves index 2 unchanged, and that item is
                            // relabelled next. The cast expects it to be a ToolBarButton.
                            tb.Items.Insert(3, ctrl);

                            (tb.Items[2] as ToolBarButton).Text = StartupBase.M_LAN.Equals("V") ? "Xem theo tk đ/ứng" : "Total amount";
                        }

                        SysFunc.LoadIcon(oBrowse.frmBrw);
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo[StartupBase.M_LAN.Equals("V") ? "bar" : "bar2"].ToString().Trim()) +
                            (StartupBase.M_LAN.Equals("V") ? ": Tk " : ": Account ") + _tk;
                        oBrowse.frmBrw.LanguageID = "GLCD2_Browse";
                        // Blocks until the main grid closes; the drill-down grids open from its
                        // key handlers while it is shown.
                        oBrowse.ShowDialog();

                        // After the main grid closes, a standalone process ends here; inside
                        // ZalnoVel, Show just returns.
                        if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                            Application.Current.Shutdown();
                    }
                }
                #endregion
            }
            else
            {
                // No command row for this menu id: nothing is shown.
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    return;
                else
                {
                    Application.Current.Shutdown();
                    return;
                }
            }
        }

        /// <summary>
        /// Refreshes the main grid by running cmdQuery again and keeps the row position where it
        /// can. If either the old or the new dataset is null, the grid is left unchanged.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet newDs = SysObj.ExcuteReader(cmdQuery);
            if (dsGlcd2 == null || newDs == null)
                return;

            DataTable rateGridTable;
            string strActiveFilter = dsGlcd2.Tables[0].DefaultView.RowFilter;
            // The active record's index is saved before the data source is swapped; it stays 0
            // when there is no active record.
            DataRecord record = oBrowse.ActiveRecord;
            int i = 0;
            if (record != null)
                i = record.Index;

            //Save the current tables to the new dataset except the report desc table.
            for (int j = newDs.Tables.Count; j < dsGlcd2.Tables.Count; )
            {
                // j never increments. Each RemoveAt shortens dsGlcd2.Tables until its count equals
                // newDs's count; for example, 2 new tables against 3 old moves table 2 once and
                // stops. A DataTable must leave its old DataSet before another DataSet can take
                // it.
                rateGridTable = dsGlcd2.Tables[j];
                dsGlcd2.Tables.RemoveAt(j);
                newDs.Tables.Add(rateGridTable);
            }

			dsGlcd2 = newDs;

            // Rebinding to the new first table replaces the grid's rows.
            oBrowse.DataGrid.DataSource = dsGlcd2.Tables[0].DefaultView;


            // The old summaries are cleared first, so the totals shown come only from the
            // refreshed second table.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            #region Tinh so du dau ky
            // Same totals block as in Show, now read from the refreshed result.
            decimal duDk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["du_dk"]);
            decimal duDk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["du_dk_nt"]);
            decimal psNo = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["ps_no"]);
            decimal psNo_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["ps_no_nt"]);
            decimal psCo = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["ps_co"]);
            decimal psCo_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["ps_co_nt"]);
            decimal duCk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["du_ck"]);
            decimal duCk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["du_ck_nt"]);
            decimal noDk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["no_dk"]);
            decimal noDk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["no_dk_nt"]);
            decimal coDk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["co_dk"]);
            decimal coDk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["co_dk_nt"]);
            decimal noCk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["no_ck"]);
            decimal noCk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["no_ck_nt"]);
            decimal coCk = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["co_ck"]);
            decimal coCk_nt = DecimalTryParse(dsGlcd2.Tables[1].Rows[0]["co_ck_nt"]);
            oBrowse.AddValueSummary(new string[] { "tk", "du_dk", "du_dk_nt","no_dk","no_dk_nt","co_dk","co_dk_nt","ps_no",
                            "ps_no_nt","ps_co","ps_co_nt","du_ck","du_ck_nt","no_ck","no_ck_nt","co_ck","co_ck_nt"}, new string[]{
                            StartupBase.M_LAN.Equals("V")?"Tổng cộng:":"Total:",
                            DecimalTryParse(duDk).ToString(M_IP_TIEN), DecimalTryParse(duDk_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(noDk).ToString(M_IP_TIEN), DecimalTryParse(noDk_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(coDk).ToString(M_IP_TIEN), DecimalTryParse(coDk_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(psNo).ToString(M_IP_TIEN), DecimalTryParse(psNo_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(psCo).ToString(M_IP_TIEN), DecimalTryParse(psCo_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(duCk).ToString(M_IP_TIEN), DecimalTryParse(duCk_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(noCk).ToString(M_IP_TIEN), DecimalTryParse(noCk_nt).ToString(M_IP_TIEN_NT),
                            DecimalTryParse(coCk).ToString(M_IP_TIEN), DecimalTryParse(coCk_nt).ToString(M_IP_TIEN_NT)});
            #endregion

            oBrowse.UpdateSumaryFields();
            // Restores the saved position only when that index still exists. For example, index 10
            // after a refresh that returns 8 rows leaves the grid's own active record.
            if (i < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[i];
        }




        /// <summary>
        /// Detail toolbar button handler. It passes nulls because oBrowse_CTRL_F5 uses neither
        /// argument.
        /// </summary>
        private void ctrlF5Button_Click(object sender, EventArgs e)
        {
            this.oBrowse_CTRL_F5(null, null);
        }


        /// <summary>
        /// Opens a grid of the detail lines behind the selected main-grid row. Its summaries show
        /// the row's opening and closing balances and the summed amounts of the lines.
        /// </summary>
        void oBrowse_CTRL_F5(object sender, EventArgs e)
        {
            string fieldLayout = sFieldArrays[1];
            // The exact type check rejects any active record that is not a plain DataRecord, and
            // so does a null record.
            if (oBrowse.DataGrid.ActiveRecord == null || !oBrowse.DataGrid.ActiveRecord.GetType().Equals(typeof(DataRecord)))
                return;

            DataRow dr = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            if (dr["tk"] is DBNull || dr["tk"] == null)
                return;

            // The dates go into the SQL text as yyyyMMdd literals, while the account and ma_dvcs
            // are sent as parameters and matched by prefix. The ma_dvcs clause is added only when
            // the dialog had a value, but the parameter is always added. The final sort key puts
            // rows with a nonzero ps_no before rows where it is 0.
            string strSqlQuery = "SELECT ct.stt_rec, ct.stt_rec0,ct.ma_ct, ct.ngay_ct, ct.so_ct,ct.dien_giai, ct.tk, ct.tk_du, ct.ma_nt, ct.ty_gia,  ct.ma_kh, ct.ma_vv,ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2  FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct  LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh WHERE ngay_ct BETWEEN  '{0}' AND '{1}'  AND ct.tk LIKE @tk + '%'" + (loc.M_MA_DVCS.ToString().Length > 0 ? " AND ma_dvcs LIKE @ma_dvcs + '%'" : "") + " ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec, ct.nh_dk, ct.stt_rec0, CASE WHEN ps_no = 0 THEN 1 ELSE 0 END";

            string strFilter = string.Format(strSqlQuery, _ngay_ct1.ToString("yyyyMMdd"),
                _ngay_ct2.ToString("yyyyMMdd"));

            SqlCommand cmdDetail = new SqlCommand(strFilter);
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = dr["tk"].ToString().Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.M_MA_DVCS.ToString();
            DataTable dtb = StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];

            // Main display grid
            detailCtrlF5 = new FormBrowse(SysObj, dtb.DefaultView, fieldLayout);
            // Esc closes this grid, and each press of Ctrl+F5 opens a new one.
            detailCtrlF5.frmBrw.EscToClose = true;
            SysFunc.LoadIcon(detailCtrlF5.frmBrw);
            detailCtrlF5.frmBrw.Title = SysFunc.Cat_Dau((StartupBase.M_LAN.Equals("V") ? "Chi tiết phát sinh của tài khoản: " : "Amount of account detail: ") + dr["tk"].ToString().Trim());

            object ob;
            decimal no;
            decimal co;

            #region Display debit balance

            SummaryDefinition sumDef;
            ValueSummaryCalculator cal;

            #region Du dau ky:

            // These casts expect decimal columns; DBNull or null counts as 0.
            ob = dr["no_dk"];
            if (ob is DBNull || ob == null) no = 0; else no = (decimal)ob;

            ob = dr["co_dk"];
            if (ob is DBNull || ob == null) co = 0; else co = (decimal)ob;

            //tcDk summary is for verticle display grid
            sumDef = new SummaryDefinition();
            // The label names the side that holds the balance: debit when no > 0, otherwise credit
            // when co > 0, otherwise neither. For example, no 0 and co 500 give "Opening credit
            // balance:". The label sits under dien_giai and the amounts under ps_no and ps_co.
            sumDef.Calculator = cal = new ValueSummaryCalculator();
            cal.Value = StartupBase.M_LAN.Equals("V")?"Số dư " + ((no > 0) ? "nợ" : (co > 0) ? "có" : "")+" đầu kỳ:":
                    "Opening " + ((no > 0) ? "debit" : (co > 0) ? "credit" : "") +" balance:";
            sumDef.Key = "tcDk";
            sumDef.StringFormat = "{0}";
            sumDef.SourceFieldName = "dien_giai";
            ((detailCtrlF5.DataGrid).FieldLayouts[0].SummaryDefinitions).Add(sumDef);
            detailCtrlF5.AddValueSummary(new string[] { "ps_no", "ps_co" },
                        new string[] { no.ToString(sIp_tien), co.ToString(sIp_tien) });



            // The _nt balances go under ps_no_nt and ps_co_nt, formatted with sIp_tien_nt.
            ob = dr["no_dk_nt"];
            if (ob is DBNull || ob == null) no = 0; else no = (decimal)ob;

            ob = dr["co_dk_nt"];
            if (ob is DBNull || ob == null) co = 0; else co = (decimal)ob;

            detailCtrlF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                        new string[] { no.ToString(sIp_tien_nt), co.ToString(sIp_tien_nt) });
            #endregion

            #region Tong Ps:
            ((detailCtrlF5.DataGrid).FieldLayouts[0].SummaryDefinitions).Add(
                        sumDef = new SummaryDefinition()
                        {
                            Calculator = cal = new ValueSummaryCalculator(),
                            Key = "tcTotal",
                            StringFormat = "{0}",
                            SourceFieldName = "dien_giai"
                        });
            // cal was assigned inside the object initializer, so this sets the label of the
            // tcTotal summary just added.
            cal.Value =StartupBase.M_LAN.Equals("V") ? "Số phát sinh trong kỳ:" : "Total arising amount:";

            // Unlike the balance summaries, these are sums over the grid's rows, formatted with
            // the options read again from the system object.
            detailCtrlF5.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
            detailCtrlF5.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
            #endregion

            #region So du cuoi ky:
            // Closing balances take the same debit/credit label rule as the opening ones, using
            // no_ck and co_ck from the selected row.
            ob = dr["no_ck"];
            if (ob is DBNull || ob == null) no = 0; else no = (decimal)ob;

            ob = dr["co_ck"];
            if (ob is DBNull || ob == null) co = 0; else co = (decimal)ob;

            //tcCk summary is for verticle display grid
            sumDef = new SummaryDefinition();
            sumDef.Calculator = cal = new ValueSummaryCalculator();
            cal.Value = StartupBase.M_LAN.Equals("V") ? "Số dư " + ((no > 0) ? "nợ" : (co > 0) ? "có" : "")+" cuối kỳ:":
                        "Closing " + ((no > 0) ? "debit" : (co > 0) ? "credit" : "") +" balance:";
            sumDef.Key = "tcCk";
            sumDef.StringFormat = "{0}";
            sumDef.SourceFieldName = "dien_giai";
            ((detailCtrlF5.DataGrid).FieldLayouts[0].SummaryDefinitions).Add(sumDef);

            detailCtrlF5.AddValueSummary(new string[] { "ps_no", "ps_co" },
                        new string[] { no.ToString(sIp_tien), co.ToString(sIp_tien) });

            ob = dr["no_ck_nt"];
            if (ob is DBNull || ob == null) no = 0; else no = (decimal)ob;

            ob = dr["co_ck_nt"];
            if (ob is DBNull || ob == null) co = 0; else co = (decimal)ob;

            detailCtrlF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                        new string[] { no.ToString(sIp_tien_nt), co.ToString(sIp_tien_nt) });
            #endregion
            #endregion

            detailCtrlF5.frmBrw.LanguageID = "GLCD2_CtrlF5";
            // Blocks until this grid is closed.
            detailCtrlF5.ShowDialog();
        }

        /// <summary>
        /// Opens a grid of the selected account's lines grouped by tk_du, with the same opening,
        /// total and closing summaries as Ctrl+F5. It records the account in _tk_ct and wires F5 on
        /// the new grid to detailF5_F5.
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {
            string fieldLayout = sFieldArrays[2];
            if (oBrowse.DataGrid.ActiveRecord == null || !oBrowse.DataGrid.ActiveRecord.GetType().Equals(typeof(DataRecord)))
                return;

            DataRow dr = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            if (dr["tk"] is DBNull || dr["tk"] == null)
                return;

            // MAX gives one value per tk_du group for the columns that are not grouped, so ngay_ct
            // is the latest date in the group and ma_nt and ty_gia are the largest values.
            string strSqlQuery = "SELECT MAX(ct.ngay_ct) as ngay_ct, ct.tk_du, MAX(ct.ma_nt) as ma_nt, MAX(ct.ty_gia) as ty_gia,  SUM(ct.ps_no) AS ps_no, SUM(ct.ps_no_nt) AS ps_no_nt,  SUM(ct.ps_co) AS ps_co, SUM(ct.ps_co_nt) AS ps_co_nt,  MAX(dmtk.ten_tk) AS ten_tk, MAX(dmtk.ten_tk2) AS ten_tk2  FROM ct00 ct LEFT JOIN dmtk ON ct.tk_du = dmtk.tk  WHERE ngay_ct BETWEEN  '{0}' AND '{1}' "+ 
"AND ct.tk LIKE @tk + '%'" + (loc.M_MA_DVCS.ToString().Length > 0 ? " AND ma_dvcs LIKE @ma_dvcs + '%'" : "") + " GROUP BY ct.tk_du";
            string strFilter = string.Format(strSqlQuery, _ngay_ct1.ToString("yyyyMMdd"),
                _ngay_ct2.ToString("yyyyMMdd"));
            // Saved for detailF5_F5, which filters on this account.
            _tk_ct = dr["tk"].ToString().Trim();
            Debug.WriteLine(strFilter, "Detail Command");
            SqlCommand cmdDetail = new SqlCommand(strFilter);
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = dr["tk"].ToString().Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.M_MA_DVCS.ToString();
            DataTable dtb = StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];

            // Main display grid
            detailF5 = new FormBrowse(SysObj, dtb.DefaultView, fieldLayout);
            // Each F5 press builds a new grid and wires this handler to it.
            detailF5.F5 += new FormBrowse.GridKeyUp_F5(detailF5_F5);
            detailF5.frmBrw.EscToClose = true;
            SysFunc.LoadIcon(detailF5.frmBrw);
            detailF5.frmBrw.Title = SysFunc.Cat_Dau((StartupBase.M_LAN.Equals("V") ? "Tổng phát sinh theo tài khoản đối ứng của tài khoản " : "Total amount of account ") + dr["tk"].ToString().Trim());

            object ob;
            decimal no;
            decimal co;

            #region Display debit balance

            SummaryDefinition sumDef;
            ValueSummaryCalculator cal;

            #region Du dau ky:
            ob = dr["no_dk"];
            if (ob is DBNull || ob == null) no = 0; else no = (decimal)ob;
            ob = dr["co_dk"];
            if (ob is DBNull || ob == null) co = 0; else co = (decimal)ob;

            //tcDk summary is for verticle display grid
            sumDef = new SummaryDefinition();
            // Same balance label rule as Ctrl+F5. Here the labels go under ten_tk (language V) or
            // ten_tk2, because this query returns no dien_giai column.
            sumDef.Calculator = cal = new ValueSummaryCalculator();
            cal.Value = StartupBase.M_LAN.Equals("V")?"Số dư "+((no > 0) ? "nợ " : (co > 0) ? "có " : "") + "đầu kỳ:":
                        "Opening "+ ((no > 0) ? "debit " : (co > 0) ? "credit " : "") + "balance:";
            sumDef.Key = "tcDk";
            sumDef.StringFormat = "{0}";
            sumDef.SourceFieldName = StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2";
            ((detailF5.DataGrid).FieldLayouts[0].SummaryDefinitions).Add(sumDef);
            detailF5.AddValueSummary(new string[] { "ps_no", "ps_co" },
                        new string[] { no.ToString(sIp_tien), co.ToString(sIp_tien) });



            ob = dr["no_dk_nt"];
            if (ob is DBNull || ob == null) no = 0; else no = (decimal)ob;
            ob = dr["co_dk_nt"];
            if (ob is DBNull || ob == null) co = 0; else co = (decimal)ob;

            detailF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                        new string[] { no.ToString(sIp_tien_nt), co.ToString(sIp_tien_nt) });
            #endregion

            #region Tong Ps:
            ((detailF5.DataGrid).FieldLayouts[0].SummaryDefinitions).Add(
                        sumDef = new SummaryDefinition()
                        {
                            Calculator = cal = new ValueSummaryCalculator(),
                            Key = "tcTotal",
                            StringFormat = "{0}",
                            SourceFieldName = StartupBase.M_LAN.Equals("V")? "ten_tk" : "ten_tk2"
                        });
            cal.Value = StartupBase.M_LAN.Equals("V")? "Số phát sinh trong kỳ:" : "Total arising amount:";

            detailF5.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" +
                SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
            detailF5.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" +
                SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
            #endregion

            #region So du cuoi ky:
            ob = dr["no_ck"];
            if (ob is DBNull || ob == null) no = 0; else no = (decimal)ob;
            ob = dr["co_ck"];
            if (ob is DBNull || ob == null) co = 0; else co = (decimal)ob;

            //tcCk summary is for verticle display grid
            sumDef = new SummaryDefinition();
            sumDef.Calculator = cal = new ValueSummaryCalculator();
            cal.Value = StartupBase.M_LAN.Equals("V")?"Số dư " + ((no > 0) ? "nợ" : (co > 0) ? "có" : "")+" cuối kỳ:":
                        "Closing "+ ((no > 0) ? "debit" : (co > 0) ? "credit" : "") + " balance:";
            sumDef.Key = "tcCk";
            sumDef.StringFormat = "{0}";
            sumDef.SourceFieldName = StartupBase.M_LAN.Equals("V")? "ten_tk" : "ten_tk2";
            ((detailF5.DataGrid).FieldLayouts[0].SummaryDefinitions).Add(sumDef);

            detailF5.AddValueSummary(new string[] { "ps_no", "ps_co" },
                        new string[] { no.ToString(sIp_tien), co.ToString(sIp_tien) });

            ob = dr["no_ck_nt"];
            if (ob is DBNull || ob == null) no = 0; else no = (decimal)ob;
            ob = dr["co_ck_nt"];
            if (ob is DBNull || ob == null) co = 0; else co = (decimal)ob;

            detailF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                        new string[] { no.ToString(sIp_tien_nt), co.ToString(sIp_tien_nt) });
            #endregion
            #endregion

            detailF5.frmBrw.LanguageID = "GLCD2_F5";
            detailF5.ShowDialog();
        }

        /// <summary>
        /// Lists the lines of account _tk_ct whose tk_du starts with the tk_du of the selected
        /// F5-grid row. It does nothing unless that row is a DataRecord with a tk_du value.
        /// </summary>
        private void detailF5_F5(object sender, EventArgs e)
        {
            string fieldLayout = sFieldArrays[3];
            if (detailF5.DataGrid.ActiveRecord == null || !detailF5.DataGrid.ActiveRecord.GetType().Equals(typeof(DataRecord)))
                return;

            DataRow dr = ((detailF5.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            if (dr["tk_du"] is DBNull || dr["tk_du"] == null)
                return;

            // Same query and sort as Ctrl+F5, with a second prefix filter on tk_du.
            string strSqlQuery = "SELECT ct.stt_rec, ct.stt_rec0,ct.ma_ct, ct.ngay_ct, ct.so_ct,ct.dien_giai, ct.tk, ct.tk_du, ct.ma_nt, ct.ty_gia,  ct.ma_kh, ct.ma_vv,ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2  FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct  LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh WHERE ct.ngay_ct BETWEEN  '{0}' AND '{1}' AND ct.tk LIKE @tk + '%' AND ct.tk_du LIKE @tk_du + '%' "+
                (loc.M_MA_DVCS.ToString().Length > 0 ? " AND ma_dvcs LIKE @ma_dvcs + '%'" : "") + " ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec, ct.nh_dk, ct.stt_rec0, CASE WHEN ps_no = 0 THEN 1 ELSE 0 END";

            string strFilter = string.Format(strSqlQuery, _ngay_ct1.ToString("yyyyMMdd"),
                _ngay_ct2.ToString("yyyyMMdd"));

            Debug.WriteLine(strFilter, "Detail Command");
            SqlCommand cmdDetail = new SqlCommand(strFilter);
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = _tk_ct;
            cmdDetail.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = dr["tk_du"].ToString().Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = loc.M_MA_DVCS.ToString();
            DataTable dtb = StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[0];

            // Main display grid
            FormBrowse detailF5F5 = new FormBrowse(SysObj, dtb.DefaultView, fieldLayout);
            detailF5F5.frmBrw.EscToClose = true;
            SysFunc.LoadIcon(detailF5F5.frmBrw);
            // The V title names _tk, the account typed in the dialog, while the other title names
            // both tk_du and _tk.
            detailF5F5.frmBrw.Title = StartupBase.M_LAN.Equals("V") ? 
                SysFunc.Cat_Dau("Chi tiet doi ung voi tai khoan " + _tk.Trim()) : "Details of acct. " + dr["tk_du"].ToString().Trim() + " reference to acct. " + _tk.Trim();

            detailF5F5.frmBrw.LanguageID = "GLCD2_F5_F5";
            // This grid is a local variable with no key handlers, so drilling down ends here.
            detailF5F5.ShowDialog();
        }


        /// <summary>
        /// Previews the report file named in rep_file, using copies of the main table, the totals
        /// table and dtInfo. Copy is needed because a table that belongs to dsGlcd2 or to its own
        /// set cannot be added to another DataSet.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            DataSet dsCtrlF7 = new DataSet();
            dsCtrlF7.Tables.Add(dsGlcd2.Tables[0].Copy());
            dsCtrlF7.Tables.Add(dsGlcd2.Tables[1].Copy());
            dsCtrlF7.Tables.Add(dtInfo.Copy());

            ReportManager rp = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsCtrlF7, "Table");
            rp.Preview(dsCtrlF7);
        }

        /// <summary>
        /// Checks a list such as "ngay_ct:100;foo:50" against the table's columns. It splits
        /// entries at ';' and takes the text before ':' as the name; with no foo column it writes
        /// "Column foo is invalid." to debug output and throws nothing. Null or empty inputs return
        /// at once.
        /// </summary>
        private void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;
            DataColumnCollection dcCol = data.Columns;
            string[] fields = fieldList.Split(";".ToCharArray());
            bool status;
            string[] fieldInfos;
            foreach (string strInfo in fields)
            {
                fieldInfos = strInfo.Split(":".ToCharArray());
                status = dcCol.Contains(fieldInfos[0]);
                if (status == false)
                    Debug.WriteLine(string.Format("Column {0} is invalid.", fieldInfos[0]));
            }
        }

        /// <summary>
        /// Converts through ToString and decimal.TryParse with the current culture. Null, DBNull
        /// (empty text) and unparsable text give 0, because TryParse sets result to 0 on failure; a
        /// decimal value parses back from its own string form.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }

        
    }
}
