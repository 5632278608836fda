/*
 * Runs a report command. Run loads the command row for the menu id and splits its parameter string
 * into the static settings. It then reads the currency, period-start and language options and
 * shows the filter form modally. CallGridVouchers runs the command's stored procedure with those
 * settings, puts the last result set into DataSourceReport as tbDetail beside a copy of tbInfo,
 * and shows it in a dynamic browse grid. Grid key handlers rerun the query, reshow the filter form
 * or preview the report, and a template change reruns it with new select and join text. Run must
 * come first, and the first CallGridVouchers call must precede the others, because it creates cmd
 * and oBrowse.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using LorlaNor;
using LorlaNor.SM.FormBrowseDynamic;
using System.Diagnostics;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using System.Collections.Generic;
using System.ComponentModel;

namespace ELDELOR1FTK
{
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Data passed to the report preview; after a grid load it holds a tbInfo copy plus
        /// tbDetail, and after a template change it holds tbPh plus a tbInfo copy.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Header table that is copied, never added directly, into each report data set, because a
        /// DataTable can belong to only one DataSet at a time.
        /// </summary>
        public static DataTable tbInfo = new DataTable();

        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;

        public static string _TK_DU = "";
        public static string _TK_LTDU = "";
        /// <summary>
        /// Used as is when the command's parameter string has only three parts.
        /// </summary>
        public static string _TK_CK = "521";
        public static int _NO_CO = 1;
        private static FormLoc _frmSearch;
        private static FormBrowseDynamic oBrowse;
        /// <summary>
        /// Stays -1 until the first load, and is passed to the report manager on F7; GetTableShow
        /// returns an empty string for any value other than 0 or 1.
        /// </summary>
        private static int KindStyleReport = -1;

        private static DataRow CommandInfo;
        public static string _TK_THUE;
        public static string _TK_DU_THUE = "";
        public static string _TK;
        public static string strLan = String.Empty;
        public static string sqlTableView = "v_ELDELOR1TK";
        public static string idtemplate = "";

        public override void Run()
        {
            StartupBase.Namespace = "ELDELOR1FTK";

            try
            {
                // A null row means no command is set up for this menu id, so nothing else can run.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                    // When hosted inside ZalnoVel, the host is left running and only this command
                    // returns.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        App.Current.Shutdown();
                    return;
                }

                // Parts map in order to _TK, _NO_CO, _TK_THUE and, if present, _TK_CK; with
                // "A;1;B", _TK_CK keeps its default, and with "A;1;B;C" it becomes C. Fewer than
                // three parts or a non-numeric second part throws, which the catch below logs.
                string[] strpara = CommandInfo["parameter"].ToString().Split(';');
                _TK = strpara[0];
                _NO_CO = Convert.ToInt16(strpara[1]);
                _TK_THUE = strpara[2];
                if (strpara.Length > 3)
                    _TK_CK = strpara[3];

                M_ma_nt0 = ((object)SysObj.GetOption("M_MA_NT0")).ToString();
                // A direct cast, so the system variable must hold a DateTime or the catch below
                // logs the error.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                strLan = ((object)SysObj.GetOption("M_LAN")).ToString().ToUpper();

                _frmSearch = new FormLoc();
                // The title comes from bar when the language is V and from bar2 otherwise, passed
                // through SysFunc.Cat_Dau.
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Blocks until the filter form closes; the app then shuts down unless hosted in
                // ZalnoVel.
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    App.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Errors are only logged here; the app is not shut down on this path.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Built once on the first load and kept, so reloads and template changes only update
        /// parameter values on the same command.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Browse column spec separated by ';', where each entry starts with a column name followed
        /// by ':', as the missing-column check below parses it.
        /// </summary>
        private static string arrStrBrowse1;

        /// <summary>
        /// Loads the grid data; true builds the command, grid and handlers and shows the grid
        /// modally, while false reruns the stored command and rebinds the existing grid.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string filter, int KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowseDynamic(SysObj, "ELDELOR1FTK.exe", "v_ELDELOR1TK");
                    cmd = new SqlCommand();
                    // The procedure name comes from the command row, and the arguments are
                    // positional, so their order here must match the procedure's parameter list,
                    // including the literal empty string in twelfth place.
                    cmd.CommandText = @"Exec " + CommandInfo["store_proc"]
                                                            + @" @StartDate , @EndDate , @Condition, @no_co, @tk, @tk_du, @tk_du_lt, @tk_ck, @tk_thue, @tk_thue_du, '', @Select, @Join";
                    // A value whose text is empty is sent as an empty string; any other value is
                    // cast to DateTime and sent as eight digits, year then month then day.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@no_co", SqlDbType.Int).Value = _NO_CO;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = _TK;
                    cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = _TK_DU;
                    cmd.Parameters.Add("@tk_du_lt", SqlDbType.VarChar).Value = _TK_LTDU;
                    cmd.Parameters.Add("@tk_ck", SqlDbType.VarChar).Value = _TK_CK;
                    cmd.Parameters.Add("@tk_thue", SqlDbType.VarChar).Value = _TK_THUE;
                    cmd.Parameters.Add("@tk_thue_du", SqlDbType.VarChar).Value = _TK_DU_THUE;
                    //Kiểu cấu hình kiểu mới.
                    cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = oBrowse.SelectedFields;
                    cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = oBrowse.JoinClause;

                    DataSet DsRep = SysObj.ExcuteReader(cmd);
                    // A copy is added, so tbInfo itself stays free to be copied again on later
                    // loads.
                    DataSourceReport.Tables.Add(tbInfo.Copy());
                    // The detail data is the last result set; it must be removed from DsRep before
                    // it is added to DataSourceReport, since a table already in one DataSet cannot
                    // be added to another.
                    var tbDetail = DsRep.Tables[DsRep.Tables.Count - 1];
                    DsRep.Tables.Remove(tbDetail);
                    tbDetail.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(tbDetail);

                    KindStyleReport = KindReport;
                    arrStrBrowse1 = GetTableShow(KindStyleReport);
                    // Finds the report templates for this program in the current language that are
                    // either default or linked to the current user in dmbcuser.
                    var cmd1 = new SqlCommand(@"select * from dynamicreport where [procedure] LIKE 'ELDELOR1FTK.exe' AND ([default] = 1 OR EXISTS (SELECT 1 FROM dmbcuser WHERE ma_file LIKE 'ELDELOR1FTK.exe' AND user_name LIKE @user_name AND id = dynamicreport.id)) AND lan = @lan");
                    cmd1.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    cmd1.Parameters.Add("@lan", SqlDbType.VarChar).Value = M_LAN;
                    var TbCombo = SysObj.ExcuteReader(cmd1).Tables[0];
                    if (TbCombo.Rows.Count >= 1)
                    {
                        // The last row whose default is 0 wins, otherwise row 0; defaults 1,0,1,0
                        // pick index 3, and defaults 1,1 pick index 0. The chosen row's browse
                        // text replaces the spec from GetTableShow.
                        var selectedIndex = 0;
                        for (int i = 0; i < TbCombo.Rows.Count; i++)
                        {
                            if (Convert.ToInt16(TbCombo.Rows[i]["default"]) == 0)
                                selectedIndex = i;
                        }
                        _Select = TbCombo.Rows[selectedIndex]["select_cols"].ToString();
                        _Join = TbCombo.Rows[selectedIndex]["join_clauses"].ToString();
                        arrStrBrowse1 = TbCombo.Rows[selectedIndex]["browse"].ToString();
                    }

                    // Handlers are attached only on the first load, so reloads do not attach them
                    // a second time.
                    oBrowse.F7 += new FormBrowseDynamic.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.LoadTemplate += new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic.GridLoadTemplate(oBrowse_LoadTemplate);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    // Falls back to the command's first browse spec for the language when the
                    // browse form has no fields of its own.
                    if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                    {
                        if (M_LAN.Equals("V"))
                        {
                            oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Trim();
                        }
                        else
                        {
                            oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Trim();
                        }
                    }
                    oBrowse.ObrowseView = tbDetail.DefaultView;
                    // Sorting is set from a background-priority dispatcher call after Loaded, so
                    // it runs once higher-priority work queued during loading has finished.
                    oBrowse.frmBrw.Loaded += (s, e) =>
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.SortByOneFieldOnly;

                        }));
                    };
                }
                else
                {
                    // Only the date, filter and account values are refreshed; @Select and @Join
                    // keep whatever the first load or the last template change set.
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@no_co"].Value = _NO_CO;
                    cmd.Parameters["@tk"].Value = _TK;
                    cmd.Parameters["@tk_ck"].Value = _TK_CK;
                    cmd.Parameters["@tk_du"].Value = _TK_DU;
                    cmd.Parameters["@tk_du_lt"].Value = _TK_LTDU;
                    cmd.Parameters["@tk_thue"].Value = _TK_THUE;
                    cmd.Parameters["@tk_thue_du"].Value = _TK_DU_THUE;

                    DataSet DsRep = SysObj.ExcuteReader(cmd);
                    // The old tables are dropped first so the tbInfo copy and the new tbDetail do
                    // not clash with tables of the same name.
                    DataSourceReport.Tables.Clear();
                    DataSourceReport.Tables.Add(tbInfo.Copy());
                    var tbDetail = DsRep.Tables[DsRep.Tables.Count - 1];
                    DsRep.Tables.Remove(tbDetail);
                    tbDetail.TableName = "tbDetail";

                    KindStyleReport = KindReport;

                    arrStrBrowse1 = GetTableShow(KindStyleReport);
                    var cmd1 = new SqlCommand(@"select * from dynamicreport where [procedure] LIKE 'ELDELOR1FTK.exe' AND ([default] = 1 OR EXISTS (SELECT 1 FROM dmbcuser WHERE ma_file LIKE 'ELDELOR1FTK.exe' AND user_name LIKE @user_name AND id = dynamicreport.id)) AND lan = @lan");
                    cmd1.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    cmd1.Parameters.Add("@lan", SqlDbType.VarChar).Value = M_LAN;
                    var TbCombo = SysObj.ExcuteReader(cmd1).Tables[0];
                    if (TbCombo.Rows.Count >= 1)
                    {
                        var selectedIndex = 0;
                        for (int i = 0; i < TbCombo.Rows.Count; i++)
                        {
                            if (Convert.ToInt16(TbCombo.Rows[i]["default"]) == 0)
                                selectedIndex = i;
                        }
                        _Select = TbCombo.Rows[selectedIndex]["select_cols"].ToString();
                        _Join = TbCombo.Rows[selectedIndex]["join_clauses"].ToString();
                        arrStrBrowse1 = TbCombo.Rows[selectedIndex]["browse"].ToString();
                    }

                    // The layout is rebuilt from the current browse spec against the new table
                    // before the grid is rebound to it.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    var fld = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, arrStrBrowse1, tbDetail);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fld);
                    oBrowse.BrowseFields = arrStrBrowse1;
                    oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
                    DataSourceReport.Tables.Add(tbDetail);
                    // Summaries are cleared and rebuilt, so totals reflect the new rows and
                    // layout.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    if (!isFirstLoad)
                    {
                        // The first record is activated only when rows exist, after rebinding,
                        // through a background dispatcher call.
                        if (oBrowse.DataGrid.Records.Count > 0)
                        {
                            oBrowse.frmBrw.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                            }),
                            DispatcherPriority.Background);
                        }
                    }

                    // Column names are the text before ':' in each entry; with "a:x;b:y" and only
                    // column a returned, the message shows "b".
                    var arr = arrStrBrowse1.Split(';');
                    var cols = arr.Select(x => x.Split(':')[0]).ToArray();
                    var ls = cols.Where(x => !tbDetail.Columns.Contains(x)).ToArray();
                    if (ls.Any()) MessageBox.Show(string.Join(",", ls));
                }

                // Only the first load opens the grid; it blocks until the grid window closes, and
                // then the filter form is closed.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ELDELOR1FTK_1";
                    //Mở Form
                    oBrowse.ShowDialog();

                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Reloads with the filter form's current condition, dates and selected template kind from
        /// cbMauBaoCao2.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var filter = _frmSearch.GetFilter();
            var kind = Convert.ToInt16(_frmSearch.cbMauBaoCao2.Value);
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, filter, kind);
        }

        /// <summary>
        /// Shows the existing filter form again; the Closing handler cancels closing and collapses
        /// the form, so the same instance stays available for later reloads.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;

            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Copies the grid's currently filtered rows into tbDetail of DataSourceReport for the
        /// preview, then calls ResetFilter on the same table afterwards.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            var rep = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            rep.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        private static string _Select = "";
        private static string _Join = "";

        /// <summary>
        /// Picks the browse spec by language and kind: language V reads Vbrowse1 or Vbrowse2, any
        /// other language reads Ebrowse1 or Ebrowse2, with kind 0 giving the first and kind 1 the
        /// second.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string arrStrBrowse = string.Empty;
            switch (strLan)
            {
                case "V":

                    switch (KindReport)
                    {
                        case 0:
                            arrStrBrowse = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            arrStrBrowse = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            arrStrBrowse = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            arrStrBrowse = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            return arrStrBrowse;
        }

        /// <summary>
        /// Applies a chosen template by rerunning the stored command with its select and join text
        /// and rebinding the grid to the new columns.
        /// </summary>
        private static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            cmd.Parameters["@Select"].Value = select;
            cmd.Parameters["@Join"].Value = join;

            // The tbInfo copy is taken before DataSourceReport is replaced, because the old set is
            // discarded just after; this local hides the static tbInfo.
            var tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
            DataSourceReport = new DataSet();
            DataSet DsRep = SysObj.ExcuteReader(cmd);

            // This takes the last result set, as CallGridVouchers does. Only @Select and @Join
            // change; every other parameter keeps its value from the last run.
            var tbMain = DsRep.Tables[DsRep.Tables.Count - 1];
            DsRep.Tables.Remove(tbMain);
            // The grid binds to tbMain, while DataSourceReport receives a separate copy named
            // tbPh.
            tbMain.TableName = "tbMain";

            var tbPh = tbMain.Copy();
            tbPh.TableName = "tbPh";

            DataSourceReport = new DataSet();
            DataSourceReport.Tables.Add(tbPh);
            DataSourceReport.Tables.Add(tbInfo.Copy());

            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            var fld = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, tbMain);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fld);

            oBrowse.frmBrw.oBrowse.DataSource = tbMain.DefaultView;

            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            // Same check as after a reload, run against the template's browse spec.
            var arr = vbrowse.Split(';');
            var cols = arr.Select(x => x.Split(':')[0]).ToArray();
            var ls = cols.Where(x => !tbMain.Columns.Contains(x)).ToArray();
            if (ls.Any()) MessageBox.Show(string.Join(",", ls));
        }
    }
}
