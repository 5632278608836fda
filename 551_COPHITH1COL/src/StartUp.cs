/*
 * Runs a two-level report screen. Run looks up the command row for Menu_Id, reads system options
 * and shows the FrmLoc search window modally. QueryData with isFirstLoad true goes through
 * CallGridVouchers: it builds the static SqlCommand, runs the first stored procedure named in
 * CommandInfo["store_proc"] and opens a FormBrowse grid. Later calls reuse that same command and
 * grid and change only parameter values, columns and data, so CallGridVouchers must have run
 * first. Static fields carry the last dates, filter and mode to the grid's key handlers: F5 shows
 * details, F7 previews a report, Ctrl+R refreshes and Ctrl+L shows the search window again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using SmReport;
using SmErrorLib;
using System.Data.SqlClient;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
namespace COPHITH1_COL
{
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// The single search window, shared by Run, QueryData and the key handlers. Ctrl+L shows it
        /// again, and CallGridVouchers closes it once the main grid's dialog returns.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// The Closing handler added by Ctrl+L checks this flag. While it is false, closing the
        /// search window only hides it. CallGridVouchers sets it true just before its final Close,
        /// so that call goes through.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Holds the header table "tbInfo" at index 0 and the copied result rows at index 1, and is
        /// what F7 previews. The first load adds to this set, while a refresh replaces it with a
        /// new DataSet.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        private static string Tk = string.Empty;
        private static string Tk_KoGT = string.Empty;
        /// <summary>
        /// StartDate and EndDate keep the last query's dates as yyyyMMdd strings, or empty. F5
        /// sends them unchanged to the detail procedure.
        /// </summary>
        private static string StartDate = string.Empty;
        private static string EndDate = string.Empty;
        private static string _inGroup = string.Empty;
        public static string ten_tk2 = string.Empty;
        private static FormBrowse oBrowse;
        private static FormBrowse _formDetail;
        public static DataRow CommandInfo;
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Stays -1 until the first query, then becomes 1 when KindReport is true and 2 otherwise.
        /// It picks the browse1 or browse2 column sets and is also passed to ReportManager. With
        /// -1, GetTableShow returns an empty string.
        /// </summary>
        private static int KindStyleReport = -1;
        private static int NoCo = 1;
        /// <summary>
        /// Set only in CallGridVouchers, so a refresh does not change the base filter that F5
        /// builds on.
        /// </summary>
        public static string Condition = string.Empty;

        public override void Run()
        {
            // Namespace also forms the grid's LanguageID in CallGridVouchers.
            Namespace = "COPHITH1_COL";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    // If the menu id has no command row, nothing else can run, so the method stops
                    // here after the message.
                    ExMessageBox.Show(3590, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Shutdown is skipped when the process is named ZalnoVel, so that process
                    // stays running.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }
                // A null from either call throws here and ends in the catch, because of the
                // ToString call and the unboxing cast to DateTime.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (System.DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();
                browseClosed = false;
                // The title comes from "bar" when M_LAN is "V" and from "bar2" otherwise, passed
                // through Cat_Dau.
                _frmSearch.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // Run returns only after the search window closes. CallGridVouchers closes it
                // itself after the main grid's dialog ends.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// The last value passed as tinhgt. F5 sends it again to the detail procedure.
        /// </summary>
        private static object tinhgt;
        /// <summary>
        /// Created once, in CallGridVouchers. QueryData's refresh path only reassigns values by
        /// parameter name, so the names added there must match the names indexed there.
        /// </summary>
        private static SqlCommand cmd;

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. For example,
        /// O'Neil becomes O''Neil, and null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The first query. It stores its arguments in statics, builds the header row, runs the
        /// summary procedure, fills DataSourceReport and opens the grid modally. When that dialog
        /// returns, it shuts the application down (except under the named process) and closes the
        /// search window.
        /// </summary>
        public static void CallGridVouchers(string tk, object tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_dvcs,object StartDate,object EndDate, string group, string AdvFilter, bool KindReport)
        {
            try
            {
                StartUp.tinhgt = tinhgt;
                Tk = tk;
                Tk_KoGT = tkKoGT;
                KindStyleReport = KindReport ? 1 : 2;
                NoCo = noCo;
                // The unit value becomes a prefix match. For example, ma_dvcs "A1" appends " and
                // ma_dvcs like 'A1%'" after AdvFilter.
                Condition = AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                DataTable tbInfo = new DataTable("tbInfo");
                tbInfo.Columns.Add("StartDateTime");
                tbInfo.Columns.Add("EndDateTime");
                tbInfo.Columns.Add("tk");
                tbInfo.Columns.Add("ten_tk");
                tbInfo.Columns.Add("ten_tk2");
                tbInfo.Columns.Add("NOCO");
                tbInfo.Columns.Add("LabelPS", typeof(String));
                tbInfo.Columns.Add("LabelPSNT", typeof(String));
                tbInfo.Columns.Add("LabelPS_E", typeof(String));
                tbInfo.Columns.Add("LabelPSNT_E", typeof(String));
                // Eight values fill the first eight of the ten columns in order, so LabelPS and
                // LabelPSNT start as "". LabelPS_E and LabelPSNT_E stay unset until filled below.
                // ten_tk2 here is the static field, not a parameter.
                tbInfo.Rows.Add(
                       string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(StartDate)),
                       string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(EndDate)),
                       tk,
                       ten_tk,
                       ten_tk2,
                       noCo,
                       "",
                       ""
                       );
                // The StartDate and EndDate parameters hide the static fields of the same names,
                // so the class name is needed to write to the statics.
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", Convert.ToDateTime(StartDate));
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", Convert.ToDateTime(EndDate));
                
                cmd = new SqlCommand();
                // store_proc is split on '|'. Piece 0 names this summary procedure, and piece 1
                // names the detail procedure used by F5. Only the procedure name is joined into
                // the text; every value goes in as a parameter.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Tk,@Tinh_gt,@TkKoGT,@Condition,@NoCo,@inGroup";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@Tinh_gt", SqlDbType.Int).Value = tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                // Carries the same filter as Condition, but with " AND 1=1 AND " in front.
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                cmd.Parameters.Add("@inGroup", SqlDbType.VarChar).Value = group;
                // Table 0 holds the grid rows. The first cell of table 1 holds a ';'-separated
                // list of extra column codes that GetStringBrowse turns into grid columns.
                DataSet ds= SysObj.ExcuteReader(cmd);
                DataTable dt = ds.Tables[0];
                // The report gets its own copy, while the grid binds to dt itself.
                DataTable dt2 = dt.Copy();
                // NoCo 1 gives the debit labels and any other value gives the credit labels. This
                // path sets only LabelPS and LabelPS_E, while the refresh path also sets
                // LabelPSNT.
                if (NoCo == 1)
                {
                    tbInfo.Rows[0]["LabelPS"]       = "PHÁT SINH NỢ";
                    tbInfo.Rows[0]["LabelPS_E"] = "DEBIT AMOUNT";
                }
                else
                {
                    tbInfo.Rows[0]["LabelPS"]       = "PHÁT SINH CÓ";
                    tbInfo.Rows[0]["LabelPS_E"] = "CREDIT AMOUNT";
                }

                // QueryData later finds this header table by its name "tbInfo".
                DataSourceReport.Tables.Add(tbInfo);
                DataSourceReport.Tables.Add(dt2);

                // The column spec is assembled in order from piece 0 of the browse setting, then
                // the generated columns, then ";" and piece 1.
                string browseFields = GetTableShow(KindStyleReport, 0);
                browseFields += GetStringBrowse(ds.Tables[1]);
                browseFields = browseFields + ";" + GetTableShow(KindStyleReport, 1);

                oBrowse = new FormBrowse(SysObj, dt.DefaultView,
                                                                    browseFields
                                                                    );
                // F5 opens details, F7 previews the report, Ctrl+R re-runs the query and Ctrl+L
                // reopens the search window. Ctrl+L is wired through the CTRL_R delegate type.
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                // The braces only open a scope. Turning off AllowEdit makes the grid read-only.
                var fieldsetting = oBrowse.frmBrw.oBrowse.FieldSettings;
                {
                    fieldsetting.AllowEdit = false;
                };

                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString() + ": Tk " + tk) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString() + ": Account " + tk);
                oBrowse.frmBrw.LanguageID = Namespace + "_1";
                
                // This blocks while the user works in the grid. All refreshes happen from inside
                // it through the key handlers.
                oBrowse.ShowDialog();
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                browseClosed = true;
                _frmSearch.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Shows the hidden search window again with isFirstLoad cleared and focus on the start
        /// date.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            // Each Ctrl+L press adds another handler. Because every handler only cancels and
            // hides, repeated presses just repeat the hide.
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;//hủy event closing của Window
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }


        /// <summary>
        /// With isFirstLoad true, it remembers the group and hands everything to CallGridVouchers.
        /// Otherwise, it re-runs the existing command and updates the open grid in place.
        /// </summary>
        public static void QueryData(
            bool isFirstLoad,
            string tk, object tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_dvcs, object StartDate, 
            object EndDate, string group, string AdvFilter, bool KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    // Ctrl+R later passes _inGroup back in as the group.
                    _inGroup = group;
                    CallGridVouchers(
                        tk, tinhgt, tkKoGT, noCo, ten_tk, ma_dvcs, StartDate,
                        EndDate, group, AdvFilter, KindReport);
                }
                else
                {
                    StartUp.tinhgt = tinhgt;
                    Tk = tk;
                    Tk_KoGT = tkKoGT;
                    KindStyleReport = KindReport ? 1 : 2;
                    NoCo = noCo;

                    // The filter is rebuilt from the search window's condition grid. When its
                    // first filter is null, " 1=1 " is used instead.
                    _frmSearch.GridSearch._GenerateSQLString();
                    string s = _frmSearch.GridSearch.arrStrFilter[0] ?? " 1=1 ";
                    // A department filter is added only when its text box is not blank, as a
                    // prefix match.
                    if (!string.IsNullOrEmpty(_frmSearch.txtmabpht.Text.Trim())) s = s+" AND ma_bpht like '" + EscapeSql(_frmSearch.txtmabpht.Text.Trim())+"%'";
                    s = s + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                    // The stored dates are replaced by the StartDate and EndDate arguments.
                    StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", Convert.ToDateTime(StartDate));
                    StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", Convert.ToDateTime(EndDate));
                    cmd.Parameters["@StartDate"].Value = StartUp.StartDate;
                    cmd.Parameters["@EndDate"].Value = StartUp.EndDate;
                    cmd.Parameters["@Tk"].Value = Tk;
                    cmd.Parameters["@Tinh_gt"].Value = tinhgt;
                    cmd.Parameters["@TkKoGT"].Value = tkKoGT;
                    cmd.Parameters["@Condition"].Value = " AND 1=1 AND " + s + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                    cmd.Parameters["@NoCo"].Value = noCo;
                    cmd.Parameters["@inGroup"].Value = group;

                    // The header row is copied from the current set, then only the dates and
                    // labels are changed. The copy goes into the new DataSet built below.
                    DataTable dt = DataSourceReport.Tables["tbInfo"].Copy();
                    dt.Rows[0]["StartDateTime"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(StartDate));
                    dt.Rows[0]["EndDateTime"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(EndDate));
                    var ds= SysObj.ExcuteReader(cmd);
                    DataTable dt1=ds.Tables[0];
                    DataTable dt2 = dt1.Copy();
                    if (NoCo == 1)
                    {
                        // Unlike the first load, the labels here depend on M_LAN: Vietnamese text
                        // for "V" and English otherwise. LabelPSNT is filled as well.
                        dt.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ" : "DEBT INCURRED";
                        dt.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ NT" : "FOREIGN CURRENCY DEBT INCURRED";
                    }
                    else
                    {
                        dt.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ" : "ARISING";
                        dt.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ NT" : "FOREIGN CURRENCY ARISING";
                    }
                    // After a refresh, F7 previews this new set.
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dt);
                    DataSourceReport.Tables.Add(dt2);

                    string browseFields = GetTableShow(KindStyleReport, 0);
                    browseFields += GetStringBrowse(ds.Tables[1]);
                    browseFields = browseFields + ";" + GetTableShow(KindStyleReport, 1);

                    // The grid is rebuilt in place. It takes the new column spec, gets a fresh
                    // field layout created against dt1, and then gets the new rows.
                    oBrowse.BrowseFields = browseFields;
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    FieldLayout layer = SysFunc.CreateFieldLayout(SysObj, (BasicGridView)oBrowse.frmBrw.oBrowse, browseFields, dt1);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(layer);
                    oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString() + ": Tk " + tk) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString() + ": Account " + tk);
                    oBrowse.frmBrw.oBrowse.DataSource = dt1.DefaultView;
                    // The new layout's summaries are cleared before UpdateSumaryFields fills them
                    // again, and then an active record is chosen.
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

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Because isGTNT is always true, every Ctrl+R refresh sets KindStyleReport to 1.
            bool isGTNT = true;
            int col_type;
            if (!int.TryParse(_frmSearch.cbMauBaoCao2.Value.ToString(), out col_type)) col_type = 1;
            string s = _frmSearch.GetAdvFilter();
            // Re-runs the query through the refresh path. It reuses the stored Tk, Tk_KoGT, NoCo
            // and group, and reads everything else fresh from the search window's controls.
            QueryData(false,
                Tk,
                _frmSearch.cbTinhGT.Value,
                Tk_KoGT,
                NoCo,
                _frmSearch.lblNameAccount.Text,
                _frmSearch.txtMaDVCS.Text,
                _frmSearch.TxtStartDateTime.Value,
                _frmSearch.TxtEndDateTime.Value, _inGroup, s, isGTNT);
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens when no row is active or the active record is not a data row,
                // such as a group or summary row.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                // Two captions are built: "tk - ten_tk" for the Vietnamese title and "tk -
                // ten_tk2" for the English one.
                string ten_tk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim() + " - " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ten_tk"].ToString().Trim();
                string ten_tk1 = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim() + " - " + (oBrowse.ActiveRecord.DataItem as DataRowView)["ten_tk2"].ToString().Trim();
                // Starts from the first load's filter. For each ma_dvcs or ma_bpht column in the
                // grid, an exact match on the active row's value is added. For example, a row with
                // ma_dvcs "A1" adds " AND ma_dvcs = 'A1'".
                string Condition1 = StartUp.Condition;
                for (int i = 0; i < oBrowse.DataGrid.FieldLayouts[0].Fields.Count; i++)
                {
                    if (oBrowse.DataGrid.FieldLayouts[0].Fields[i].Name == "ma_dvcs")
                    {
                        Condition1 += " AND ma_dvcs = '" + EscapeSql(oBrowse.ActiveRecord.Cells["ma_dvcs"].Value.ToString().Trim()) + "'";

                    }
                    if (oBrowse.DataGrid.FieldLayouts[0].Fields[i].Name == "ma_bpht")
                    {
                        Condition1 += " AND ma_bpht = '" + EscapeSql(oBrowse.ActiveRecord.Cells["ma_bpht"].Value.ToString().Trim()) + "'";
                    }
                }
                SqlCommand cmd = new SqlCommand();
                // Uses piece 1 of store_proc and sends no @inGroup parameter. If store_proc has no
                // '|', the index throws and the catch logs it.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate,@EndDate,@Tk,@Tinh_gt,@TkKoGT,@Condition,@NoCo";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                // The dates come from the last query's statics, but the account comes from the
                // active row rather than from the static Tk.
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
                cmd.Parameters.Add("@Tinh_gt", SqlDbType.Int).Value = tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = Tk_KoGT;
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition1;
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = NoCo;

                DataSet ds=SysObj.ExcuteReader(cmd);
                DataTable dt = ds.Tables[0];



                // The detail grid uses piece 1 of the browse setting. Its Esc key closes only this
                // detail window.
                _formDetail = new FormBrowse(SysObj, dt.DefaultView,
                                                                    GetTable4DetailShow(KindStyleReport, NoCo)
                                                                    );
                _formDetail.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);

                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                _formDetail.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau("Chi tiet phat sinh cua " + ten_tk) : "Details of " + ten_tk1.Trim() + " .";
                _formDetail.frmBrw.LanguageID = "COTKTH2_COL_2";
                _formDetail.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }//oBrowse_F5(object sender, EventArgs e) - Xem chi tiết


        /// <summary>
        /// Closes the window of whichever FormBrowse raised Esc.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from "rep_file", and the layout kind from KindStyleReport.
            ReportManager RM = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // Before preview, DSCopyWithFilter receives the grid and DataSourceReport by ref, with
            // index 1, the slot that holds the result copy.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, 1);
            RM.Preview(DataSourceReport);
        }
        /// <summary>
        /// Picks Vbrowse1 or Vbrowse2 for language "V", or Ebrowse1 or Ebrowse2 otherwise, and
        /// returns the '|'-separated piece at location. For example, "V", 2 and location 1 give the
        /// second piece of Vbrowse2. The local M_LAN is read fresh from options and uppercased, and
        /// any KindReport other than 1 or 2 gives an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport, int location)
        {
            string browseFields = string.Empty;
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            browseFields = CommandInfo["Vbrowse1"].ToString().Split('|')[location];
                            break;
                        case 2:
                            browseFields = CommandInfo["Vbrowse2"].ToString().Split('|')[location];

                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            browseFields = CommandInfo["Ebrowse1"].ToString().Split('|')[location];
                            break;
                        case 2:
                            browseFields = CommandInfo["Ebrowse2"].ToString().Split('|')[location];
                            break;
                    }
                    break;
            }
            return browseFields;
        }
        /// <summary>
        /// Turns the code list in the first cell into column specs. It returns "" for an empty
        /// table or an empty cell. For example, "BT_A1;Ablank_code;Aabc" sorts to Aabc,
        /// Ablank_code, BT_A1. The first blank_code item is then moved to the front, giving
        /// Ablank_code, Aabc, BT_A1, and each item is converted in that order.
        /// </summary>
        private static string GetStringBrowse(DataTable dataTable)
        {
            if (dataTable.Rows.Count == 0) return "";
            string tmp = dataTable.Rows[0][0].ToString();
            if (tmp == "") return "";
            string result = "";
            string[] items = tmp.Split(';');
            Array.Sort(items, new StringBrowseCompare());
            List<string> lstBrowse = items.ToList();
            for (int i = 0; i < lstBrowse.Count; i++)
            {
                if (lstBrowse[i].Trim().Substring(1).StartsWith("blank_code"))
                {
                    string y = lstBrowse[i];
                    lstBrowse.RemoveAt(i);
                    lstBrowse.Insert(0, y);
                    break;
                }
            }
            foreach (string item in lstBrowse)
                result += ConvertStringBrowse(item.Trim());
            return result;
        }

        /// <summary>
        /// The first character selects the kind. An "A" item becomes a column captioned with the
        /// rest of its name, so "Aabc" gives ";Aabc:H=abc:130:N0:I0:S". blank_code also gets a
        /// second ":H=" with a language-specific caption. Any other prefix is kept only when
        /// characters 1 to 3 are "T_A", which gives a total column. Otherwise it returns "" and the
        /// item is dropped. M_LAN here is the inherited value, not uppercased.
        /// </summary>
        private static string ConvertStringBrowse(string item)
        {
            string dataType = item.Substring(0, 1);
            string result = ";" + item + ":H=";


            switch (dataType)
            {
                case "A":
                    if (item.Substring(1).Equals("blank_code"))
                    {
                        if (M_LAN == "V")
                            result += item.Substring(1) + ":130:N0" + ":S" + ":I0" + ":H=Không nhập mã";  //(defaut)
                        else
                            result += item.Substring(1) + ":130:N0" + ":S" + ":I0" + ":H=No code";    // tieng anh
                    }
                    else
                        if (M_LAN == "V")
                            result += item.Substring(1) + ":130:N0:I0:S";  //(defaut)
                        else
                            result += item.Substring(1) + ":130:N0:I0:S";    // tieng anh
                    break;
                default:
                    string sufix = item.Substring(1,3); //T_A=tổng phát sinh
                    switch (sufix)
                    {
                        case "T_A":
                            if (M_LAN == "V")
                                result += "Tổng ps" + ":N0" + ":I0" + ":S";
                            else
                                result += "Total amount" + ":N0" + ":I0" + ":S";
                            break;
                        default:
                            return "";
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Works like GetTableShow with location fixed at 1, but the language comes from
        /// StartupBase.M_LAN uppercased.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport, int NoCo)
        {
            string browseFields = string.Empty;
            string M_LAN = StartupBase.M_LAN.ToUpper();
            switch (M_LAN)
            {

                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            browseFields = CommandInfo["Vbrowse1"].ToString().Split('|')[1];
                            break;
                        case 2:
                            browseFields = CommandInfo["Vbrowse2"].ToString().Split('|')[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            browseFields = CommandInfo["Ebrowse1"].ToString().Split('|')[1];
                            break;
                        case 2:
                            browseFields = CommandInfo["Ebrowse2"].ToString().Split('|')[1];
                            break;
                    }
                    break;
            }
            return browseFields;
        }
    }
    /// <summary>
    /// Items starting with A, B, C or D sort ahead of all others. Among themselves, they compare by
    /// the rest of the name first and the prefix letter second. For example, "Bfoo" and "Afoo"
    /// compare as "fooB" and "fooA", so Afoo comes first. Two items with other prefixes compare as
    /// whole strings.
    /// </summary>
    class StringBrowseCompare : IComparer
    {
        private static string[] Prefix = { "A", "B", "C", "D"};
        public int Compare(object x, object y)
        {
            string xx = x.ToString().Trim();
            string yy = y.ToString().Trim();
            if (Prefix.Contains(xx.Substring(0, 1)) && Prefix.Contains(yy.Substring(0, 1)))
            {
                xx = xx.Substring(1) + xx.Substring(0, 1);
                yy = yy.Substring(1) + yy.Substring(0, 1);
                return xx.CompareTo(yy);
            }
            else
            {
                if (Prefix.Contains(xx.Substring(0, 1))) return -1;
                if (Prefix.Contains(yy.Substring(0, 1))) return 1;
                return xx.CompareTo(yy);
            }
 
        }
    }
}
