/*
 * Builds and shows a periodic report browse from one stored procedure, with drill-down and
 * printing. Run reads the command record, splits its semicolon-separated parameter into static
 * fields and shows the filter form FormLoc modally. On its first call, CallGridVouchers builds one
 * SqlCommand, keeps it in the static cmd, runs it, stores the last two result tables in
 * DataSourceReport and opens the browse form. Later calls only refresh the parameter values and
 * rerun it. The browse form's key events call back into this class to drill into a row's period
 * (F5), print (F7), reload (Ctrl+R), reopen the filter (Ctrl+L) and apply a saved column template,
 * all through shared static state, so Run has to run first and the first CallGridVouchers call has
 * to come before any reload.
 */
#region
using System;
using System.Data;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowseDynamic;
using SmReport;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Linq;
using System.Data.SqlClient;
#endregion


namespace ELDELOR1TK_TG
{
    /// <summary>
    /// All state is static and shared by Run, CallGridVouchers and every browse event handler
    /// below.
    /// </summary>
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Holds a copy of tbInfo, then tbDetailF5 and tbDetail, in that order. It is handed to
        /// ReportManager on F7 and read by the F5 drill-down.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Each load adds a copy of this table, not the table itself, to DataSourceReport, so
        /// clearing or replacing that data set leaves this one untouched.
        /// </summary>
        public static DataTable tbInfo = new DataTable();
        /// <summary>
        /// Set in Run from the system variable M_NGAY_KY1; the cast there throws if that variable
        /// is not a DateTime.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        /// <summary>
        /// Nothing in this class assigns these values, so unless they are set from outside they go
        /// to the procedure as empty strings.
        /// </summary>
        public static string _TK_DU = "";
        public static string _TK_LTDU = "";
        public static int _NO_CO = 1;
        public static string _TK_DU_THUE = "";
        public static string _TK_THUE = "";

        /// <summary>
        /// Run fills Tk_gv, Tk_tl, Tk_ck and Tk_gg, plus Tk_thue_tl and Tk_thue_gg when the
        /// parameter has enough fields. The other values here keep their empty defaults unless
        /// assigned from outside.
        /// </summary>
        public static string Tk_tl = "";
        public static string Tk_du_hbtl = "";
        public static string Tk_cktl = "";
        public static string Tk_du_cktl = "";
        public static string Tk_thue_tl = "";
        public static string Tk_du_thue_tl = "";

        public static string Tk_gg = "";
        public static string Tk_du_gg = "";
        public static string Tk_thue_gg = "";
        public static string Tk_du_thue_gg = "";

        public static string Tk_gv = "";
        public static string Tk_ck = "";

        public static DataTable tbfilter = new DataTable();
        public static string _TK_DU_CK = "";
        /// <summary>
        /// Stays -1 until the first CallGridVouchers call. It picks browse layout 1 (value 0) or 2
        /// (any other value) and is passed to ReportManager on F7.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// The upper-cased M_LAN option. Compared with "V" to choose Vietnamese or English texts
        /// and layouts.
        /// </summary>
        public static string strLan = string.Empty;
        public static string sqlTableView = "V_ELDELOR1F_TK_TG";
        /// <summary>
        /// Created once in Run and kept for the whole session; handlers read its dates, combo boxes
        /// and filter from it.
        /// </summary>
        private static FormLoc _frmSearch;
        private static FormBrowseDynamic oBrowse;
        public static FormBrowse oBrowse_ct;
        /// <summary>
        /// Command record for this menu entry. Columns read here include parameter, bar, bar2,
        /// store_proc, rep_file and the V/E browse layouts.
        /// </summary>
        static DataRow CommandInfo;
        public static string _TK;
        /// <summary>
        /// Built once on first load and reused afterwards. The reload branch and
        /// oBrowse_LoadTemplate only change its parameter values, so they need the first load to
        /// have run.
        /// </summary>
        static SqlCommand cmd;
        /// <summary>
        /// These three are filled from the chosen dynamicreport row on first load.
        /// </summary>
        private static string _Select = "";
        private static string _Join = "";
        static String arrStrBrowse1;
        /// <summary>
        /// Detail layout set by start_stringbr, used by F5 when Ktra_mau returns false.
        /// </summary>
        public static string string_browse_F5_nt = "";
        /// <summary>
        /// Entry point: loads the command record and parameters, then blocks on the filter form
        /// until it closes.
        /// </summary>
        public override void Run()
        {
            Namespace = "ELDELOR1TK_TG";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                // Without a command record there are no parameters, titles or procedure name, so
                // the program reports it and stops here.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Outside the ZalnoVel host, this program owns the application and shuts it
                    // down. Inside the host it only returns.
                    if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                    return;
                }
                string[] _ParameterList;
                // Fields are positional. For example "A;1;B;C;D;E" gives _TK=A, _NO_CO=1, Tk_gv=B,
                // Tk_tl=C, Tk_ck=D, Tk_gg=E. Fewer than six fields throws
                // IndexOutOfRangeException, which the catch below logs.
                _ParameterList = CommandInfo["parameter"].ToString().Split(';');
                _TK = _ParameterList[0];
                // Convert.ToInt16 throws FormatException on non-numeric text; the catch below logs
                // it as well.
                _NO_CO = Convert.ToInt16(_ParameterList[1]);
                Tk_gv = _ParameterList[2]; Tk_tl = _ParameterList[3]; Tk_ck = _ParameterList[4]; Tk_gg = _ParameterList[5];
                // The seventh and eighth fields are optional. When absent, Tk_thue_tl and
                // Tk_thue_gg keep their previous values.
                if(_ParameterList.Length > 6)
                    Tk_thue_tl = _ParameterList[6];
                if (_ParameterList.Length > 7)
                    Tk_thue_gg = _ParameterList[7];

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();

                _frmSearch = new FormLoc();
                // Uses the bar column when M_LAN is "V" and bar2 otherwise; the browse window
                // title is built the same way.
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Blocks until the filter form closes. After its own browse dialog returns,
                // CallGridVouchers closes this form, which ends this wait.
                _frmSearch.ShowDialog();
                // Outside the host process, closing the filter form ends the application; inside
                // the host, Run just returns.
                if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                {
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Run returns normally after a failure.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Writes Tk_ck, Tk_tl, Tk_thue_tl, Tk_gg and Tk_thue_gg into the giatri1 column of the
        /// search-grid rows with matching column_id values. It returns early when the grid or its
        /// data source is null.
        /// </summary>
        public static void load_adv3()
        {
            FormLoc _f = new FormLoc();
            if (_f.GridSearch.GrdSearch == null || _f.GridSearch.GrdSearch.DataSource == null) return;
            var dataView = _f.GridSearch.GrdSearch.DataSource as DataView;
            // Matching trims column_id and takes only the first row with that id. A missing id
            // leaves its value unset without error.
            var row = dataView.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_ck");
            if (row != null)
            {
                row["giatri1"] = Tk_ck;
            }
            var row1 = dataView.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_hbtl");
            if (row1 != null)
            {
                row1["giatri1"] = Tk_tl;
            }
            var row2 = dataView.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_thue_tl");
            if (row2 != null)
            {
                row2["giatri1"] = Tk_thue_tl;
            }
            var row3 = dataView.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_gg");
            if (row3 != null)
            {
                row3["giatri1"] = Tk_gg;
            }
            var row4 = dataView.Cast<DataRowView>().FirstOrDefault(x => x["column_id"].ToString().Trim() == "tk_thue_gg");
            if (row4 != null)
            {
                row4["giatri1"] = Tk_thue_gg;
            }
            // AcceptChanges commits the written values as the rows' original values, so they are
            // no longer flagged as modified.
            dataView.Table.AcceptChanges();
        }

        /// <summary>
        /// Nap du lieu vao form Browser
        /// </summary>
        /// <param name="isFirstLoad"></param>
        /// <param name="StartDate"></param>
        /// <param name="filter"></param>
        /// <param name="KindReport"></param>
        public static void CallGridVouchers(bool isFirstLoad, DateTime StartDate, string filter, int KindReport)
        {
            try
            {
                // The first load builds the command, browse form and handlers. Every later call
                // (Ctrl+R) goes to the else branch and reuses them.
                if (isFirstLoad)
                {
                    DataTable tbF5;
                    oBrowse = new FormBrowseDynamic(SysObj, "ELDELOR1TK_TG.exe", "v_ELDELOR1TK_TG");
                    cmd = new SqlCommand();
                    // EXEC passes the values by position, so the order of names in this text, not
                    // their names, has to follow the procedure's parameter order. For example,
                    // @Tk_ck is the eighth value. All 24 names here must also be added to
                    // Parameters below.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] +
                        " @StartDate , @Condition, @no_co, @kieu_bc, @so_ky_bc, @tk, @tk_du, @Tk_ck, @tk_du_lt, @tk_thue, @tk_thue_du"
                        + ", @tk_gv, @tk_tl, @tk_gg"
                        + ", @tk_du_hbtl, @tk_cktl, @tk_du_cktl, @tk_thue_tl, @tk_du_thue_tl"
                        + ", @tk_du_gg, @tk_thue_gg, @tk_du_thue_gg, @Select, @Join";

                    // ToString of a DateTime always yields text, so the value is always the
                    // yyyyMMdd form: four-digit year, then two-digit month and day.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value =
                        (string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate));
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@no_co", SqlDbType.Int).Value = _NO_CO;
                    // Report kind and number of periods come from the filter form's current state.
                    cmd.Parameters.Add("@kieu_bc", SqlDbType.Int).Value = _frmSearch.kieu_bc;
                    cmd.Parameters.Add("@so_ky_bc", SqlDbType.Int).Value = _frmSearch.so_ky_bc;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = _TK;
                    cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = _TK_DU;
                    cmd.Parameters.Add("@tk_du_lt", SqlDbType.VarChar).Value = _TK_LTDU;
                    cmd.Parameters.Add("@tk_thue", SqlDbType.VarChar).Value = _TK_THUE;
                    cmd.Parameters.Add("@tk_thue_du", SqlDbType.VarChar).Value = _TK_DU_THUE;
                    cmd.Parameters.Add("@Tk_ck", SqlDbType.VarChar).Value = Tk_ck;
                    cmd.Parameters.Add("@Tk_gv", SqlDbType.VarChar).Value = Tk_gv;
                    cmd.Parameters.Add("@Tk_tl", SqlDbType.VarChar).Value = Tk_tl;
                    cmd.Parameters.Add("@Tk_gg", SqlDbType.VarChar).Value = Tk_gg;
                    cmd.Parameters.Add("@tk_du_hbtl", SqlDbType.VarChar).Value = Tk_du_hbtl;
                    cmd.Parameters.Add("@tk_cktl", SqlDbType.VarChar).Value = Tk_cktl;
                    cmd.Parameters.Add("@tk_du_cktl", SqlDbType.VarChar).Value = Tk_du_cktl;
                    cmd.Parameters.Add("@tk_thue_tl", SqlDbType.VarChar).Value = Tk_thue_tl;
                    cmd.Parameters.Add("@tk_du_thue_tl", SqlDbType.VarChar).Value = Tk_du_thue_tl;
                    cmd.Parameters.Add("@tk_du_gg", SqlDbType.VarChar).Value = Tk_du_gg;
                    cmd.Parameters.Add("@tk_thue_gg", SqlDbType.VarChar).Value = Tk_thue_gg;
                    cmd.Parameters.Add("@tk_du_thue_gg", SqlDbType.VarChar).Value = Tk_du_thue_gg;
                    // The column list and join clause come from the browse form's current
                    // template; oBrowse_LoadTemplate replaces them later.
                    cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = oBrowse.SelectedFields;
                    cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = oBrowse.JoinClause;
                    using (var ds = SysObj.ExcuteReader(cmd))
                    {
                        // On first load the data set is appended to, not cleared; the tbInfo copy
                        // is always added first.
                        DataSourceReport.Tables.Add(tbInfo.Copy());
#region Cap nhat lai data mac dinh
                        // The procedure has to return at least two tables, or the negative index
                        // throws. The last table becomes tbDetail (the grid source) and the one
                        // before it becomes tbDetailF5 (the F5 drill-down source).
                        tbF5 = ds.Tables[ds.Tables.Count - 1].Copy();
                        tbF5.TableName = "tbDetail";
                        DataTable tbDetail = ds.Tables[ds.Tables.Count - 2].Copy();
                        tbDetail.TableName = "tbDetailF5";

                        DataSourceReport.Tables.Add(tbDetail);
                        DataSourceReport.Tables.Add(tbF5);
#endregion
                    }
                    #region Day token len ket noi
                    // KindStyleReport is stored only here; later reloads leave it unchanged.
                    KindStyleReport = KindReport;

                    // Selects layouts for this report in the current language that are either
                    // marked default or linked to the current user in dmbcuser.
                    var cmdReport = new SqlCommand("select * from dynamicreport where [procedure] LIKE 'ELDELOR1TK.exe' AND ([default] = 1 OR EXISTS (SELECT 1 FROM dmbcuser WHERE ma_file LIKE 'ELDELOR1TK.exe' AND user_name LIKE @user_name AND id = dynamicreport.id)) AND lan = @lan");
                    cmdReport.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    cmdReport.Parameters.Add("@lan", SqlDbType.VarChar).Value = M_LAN;
                    var dtReport = SysObj.ExcuteReader(cmdReport).Tables[0];
                    // The loop keeps the last row whose default is 0 and falls back to row 0 if
                    // none is. Example: defaults 1,0,1,0 give temp = 3.
                    if (dtReport.Rows.Count >= 1)
                    {
                        int temp = 0;
                        for (int i = 0; i < dtReport.Rows.Count; i++)
                        {
                            if (Convert.ToInt16(dtReport.Rows[i]["default"]) == 0)
                                temp = i;
                        }
                        _Select = dtReport.Rows[temp]["select_cols"].ToString();
                        _Join = dtReport.Rows[temp]["join_clauses"].ToString();
                        arrStrBrowse1 = dtReport.Rows[temp]["browse"].ToString();
                    }
                    #endregion
                    #region Management F5,F7
                    // Handlers are attached only in this first-load branch, so each one fires once
                    // per key press.
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.LoadTemplate += oBrowse_LoadTemplate;
                    // F5 is also caught at window level, so the drill-down works while focus is
                    // outside the grid.
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
                    // The grid is read-only; edits would not reach the procedure's data anyway.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    ToolBar tbToolReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                    oBrowse.ObrowseView = tbF5.DefaultView;
                    #region Tạo trường mô tả
                    // When the browse form has no saved field list, the command's VBrowse1 or
                    // EBrowse1 layout is used, according to M_LAN.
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
                    #endregion
                    oBrowse.ObrowseView = tbF5.DefaultView;
                    // Deferred to Background priority after Loaded, so the single-field sort
                    // setting is applied after the grid's own load work queued at higher priority.
                    oBrowse.frmBrw.Loaded += (s, e) =>
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            new Action(() => {
                                oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.SortByOneFieldOnly;
                            }));
                    };
                    #endregion
                }
                else
                {
                    // Only parameter values are refreshed. @Select and @Join keep whatever the
                    // first load or the last oBrowse_LoadTemplate set.
                    cmd.Parameters["@StartDate"].Value =
                            (string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate));
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@no_co"].Value = _NO_CO;
                    cmd.Parameters["@kieu_bc"].Value = _frmSearch.kieu_bc;
                    cmd.Parameters["@so_ky_bc"].Value = _frmSearch.so_ky_bc;
                    cmd.Parameters["@tk"].Value = _TK;
                    cmd.Parameters["@tk_du"].Value = _TK_DU;
                    cmd.Parameters["@tk_du_lt"].Value = _TK_LTDU;
                    cmd.Parameters["@tk_thue"].Value = _TK_THUE;
                    cmd.Parameters["@tk_thue_du"].Value = _TK_DU_THUE;
                    cmd.Parameters["@Tk_ck"].Value = Tk_ck;
                    cmd.Parameters["@Tk_gv"].Value = Tk_gv;
                    cmd.Parameters["@Tk_tl"].Value = Tk_tl;
                    cmd.Parameters["@Tk_gg"].Value = Tk_gg;
                    cmd.Parameters["@tk_du_hbtl"].Value = Tk_du_hbtl;
                    cmd.Parameters["@tk_cktl"].Value = Tk_cktl;
                    cmd.Parameters["@tk_du_cktl"].Value = Tk_du_cktl;
                    cmd.Parameters["@tk_thue_tl"].Value = Tk_thue_tl;
                    cmd.Parameters["@tk_du_thue_tl"].Value = Tk_du_thue_tl;
                    cmd.Parameters["@tk_du_gg"].Value = Tk_du_gg;
                    cmd.Parameters["@tk_thue_gg"].Value = Tk_thue_gg;
                    cmd.Parameters["@tk_du_thue_gg"].Value = Tk_du_thue_gg;
                    using (var ds = SysObj.ExcuteReader(cmd))
                    {
                        // Unlike first load, the data set is emptied first, so it again holds
                        // exactly the tbInfo copy, tbDetailF5 and tbDetail.
                        DataSourceReport.Tables.Clear();
                        DataSourceReport.Tables.Add(tbInfo.Copy());
                        var tbF5 = ds.Tables[ds.Tables.Count - 1].Copy();
                        tbF5.TableName = "tbDetail";
                        DataTable tbDetail = ds.Tables[ds.Tables.Count - 2].Copy();
                        tbDetail.TableName = "tbDetailF5";
                        // The grid is pointed at the new tbDetail view before its summaries are
                        // cleared and rebuilt below.
                        oBrowse.frmBrw.oBrowse.DataSource = tbF5.DefaultView;
                        DataSourceReport.Tables.Add(tbDetail);
                        DataSourceReport.Tables.Add(tbF5);
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                    }

                    // Selects the first record once binding has settled, so F5 has an active
                    // record right after a reload.
                    if (oBrowse.DataGrid.Records.Count > 0)
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }

                // Relabels the dien_giai column after the layout has been created, on both first
                // load and reload.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ChangeLabel(oBrowse);
                }), System.Windows.Threading.DispatcherPriority.Background);
                // On first load the browse form is modal. When it closes, the filter form is
                // closed, which lets Run continue.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ELDELOR1TK_TG_1";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Each new field layout gets fresh labels, so dien_giai is renamed again whenever the grid
        /// rebuilds its layout.
        /// </summary>
        private static void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            ChangeLabel(oBrowse);
        }
        /// <summary>
        /// Applies a saved template: reruns cmd with its select and join, rebuilds DataSourceReport
        /// keeping only the tbInfo copy, then rebuilds the grid layout from vbrowse.
        /// </summary>
        private static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            #region Tao lai nguon bao cao
            cmd.Parameters["@Select"].Value = select;
            cmd.Parameters["@Join"].Value = join;
            var _tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
            // A new DataSet object replaces the old one; anything still holding the old reference
            // keeps the old tables.
            DataSourceReport = new DataSet();
            DataTable tb;
            using (var ds = SysObj.ExcuteReader(cmd))
            {
                DataSourceReport.Tables.Add(_tbInfo.Copy());
                tb = ds.Tables[ds.Tables.Count - 1].Copy();
                tb.TableName = "tbDetail";
                var tbDetailF5 = ds.Tables[ds.Tables.Count - 2].Copy();
                tbDetailF5.TableName = "tbDetailF5";
                DataSourceReport.Tables.Add(tbDetailF5);
                DataSourceReport.Tables.Add(tb);
            }
            #endregion
            #region Taoj lai layout

            // The old layouts are removed first so that CreateFieldLayout's layout is the only
            // one, at index 0, which ChangeLabel and the summary code use.
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            var fieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, tb);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fieldLayout);
            oBrowse.frmBrw.oBrowse.DataSource = tb.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            oBrowse.UpdateSumaryFields();
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                ChangeLabel(oBrowse);
            }), System.Windows.Threading.DispatcherPriority.Background);

            #endregion

            // vbrowse is a ;-separated list whose entries begin with the field name before a
            // colon. For example "ma:W=100;dien_giai:H=x" yields ma and dien_giai. Names that the
            // result table lacks are shown together, comma-separated, in one message box.
            string[] selects = vbrowse.Split(';');
            string[] filters = selects
                .Select(x => x.Split(':')[0]).ToArray();
            var invalid = filters.Where(x => !tb.Columns.Contains(x)).ToArray();
            if(invalid.Any()) MessageBox.Show(string.Join(",", invalid));
        }

        /// <summary>
        /// Picks one dynamicreport row for this program and language, preferring rows linked to the
        /// user (a non-null b.id sorts above -1), then default rows. mau 1 returns false; mau 0 and
        /// any other value return true.
        /// </summary>
        public static bool Ktra_mau()
        {
            bool mau_show = true;
            string lan = M_LAN;
            string user_name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            string sqlString = @"select TOP 1 a.*
from dynamicreport a
	LEFT JOIN dmbcuser b
		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name where a.[procedure] LIKE 'ELDELOR1TK_TG.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            SqlCommand cmd = new SqlCommand(sqlString);
            cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = user_name;
            cmd.Parameters.Add("@lan", SqlDbType.VarChar).Value = lan;
            // With no matching row, Rows[0] throws, and int.Parse throws on a non-integer mau. The
            // caller's catch in oBrowse_F5 logs either case.
            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
            string tenDSTruong = dt.Rows[0]["ten_dstruong"].ToString();
            int mau = int.Parse(dt.Rows[0]["mau"].ToString());
            if (mau == 1)
                return false;
            else if (mau == 0)
                return true;
            return mau_show;
        }

        /// <summary>
        /// Reacts only to a bare F5; with Ctrl, Shift or Alt held the drill-down is not opened from
        /// here.
        /// </summary>
        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5)
                    && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
                oBrowse_F5(null, null);
        }
        /// <summary>
        /// Opens a detail browse of the tbDetailF5 rows whose ngay_ct falls in the active row's
        /// period.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Group or summary rows have no period text, so only data records are drilled
                // into.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;
                DataRecord row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                // dien_giai holds either "A->B" or a single date A. The first gives start A and
                // end B; the second uses A for both. Parsing follows the current culture.
                string[] ngay_ct = row.Cells["dien_giai"].Value.ToString().Split(new[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
                DateTime m_start_date = Convert.ToDateTime(ngay_ct[0]);
                DateTime m_end_date = (ngay_ct.Length > 1 ? Convert.ToDateTime(ngay_ct[1]) : Convert.ToDateTime(ngay_ct[0]));

                // Clone copies only the schema. Matching rows are imported with both bounds
                // inclusive, and ngay_ct has to hold a DateTime or the cast throws.
                DataTable tbDateTemp = DataSourceReport.Tables["tbDetailF5"].Clone();
                foreach (DataRow dr in DataSourceReport.Tables["tbDetailF5"].Rows)
                {
                    DateTime temp = (DateTime)dr["ngay_ct"];
                    if (temp >= m_start_date && temp <= m_end_date)
                    {
                        tbDateTemp.ImportRow(dr);
                    }
                }
                // start_stringbr has to run before the choice below, because the false branch uses
                // the string_browse_F5_nt it sets.
                start_stringbr(KindStyleReport);
                // Ktra_mau false uses the detail part of the ...browse2 layout; true uses the
                // detail part of the layout chosen by KindStyleReport.
                if (!Ktra_mau())
                {
                    oBrowse_ct = new FormBrowse(SysObj, tbDateTemp.DefaultView, string_browse_F5_nt);
                    oBrowse_ct.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                }
                else
                {
                    oBrowse_ct = new FormBrowse(SysObj, tbDateTemp.DefaultView, GetTableShow(KindStyleReport, true));
                    oBrowse_ct.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                }


                // The default title follows M_LAN. When a report kind is selected, its display
                // text replaces "ngay"/"dates", with strLan choosing the language.
                string title = "Chi tiet ps doanh thu theo ngay: ";
                if (M_LAN.Equals("E"))
                    title = "Detail of revenue arising on dates: ";

                var item = _frmSearch.cboKieu_bc.SelectedItem as ExComboBoxDataItem;


                if (item != null)
                {
                    if (strLan == "V")
                        title = "Chi tiet ps doanh thu theo " + item.DisplayText.Trim().ToLower() + ": ";
                    else
                        title = "Detail of revenue arising on " + item.DisplayText2.Trim().ToLower() + ": ";
                }

                oBrowse_ct.frmBrw.Title = title + row.Cells["dien_giai"].Value.ToString();
                // Cat_Dau is applied to the whole title, including the period text appended above.
                oBrowse_ct.frmBrw.Title = SysFunc.Cat_Dau(oBrowse_ct.frmBrw.Title);
                oBrowse_ct.frmBrw.LanguageID = "ELDELOR1TK_TG_2"; ;
                oBrowse_ct.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Reruns the report with the filter form's current filter and start date through the
        /// reload branch of CallGridVouchers.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmSearch.GetFilter();
            var vl = Convert.ToInt16(_frmSearch.cbMauBaoCao2.Value);
            CallGridVouchers(false, _frmSearch.startDate, filter, vl);
        }

        /// <summary>
        /// Shows the existing filter form again without a modal loop and sets its isFirstLoad flag
        /// to false.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.txtKy_bc.Focus();
            _frmSearch.Visibility = System.Windows.Visibility.Visible;
            // Closing is cancelled and the form only hidden, so the single _frmSearch instance
            // stays usable for the handlers that read from it.
            _frmSearch.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = System.Windows.Visibility.Hidden;
            };
        }
        /// <summary>
        /// Prints or previews with the command's rep_file and the stored report kind.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // tbDetail is first reduced to the grid's current filter for the preview, then reset
            // afterwards so later F5 and F7 calls see the full data.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            report.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Chooses Vbrowse1/2 or Ebrowse1/2 from strLan and KindReport, then replaces "1" with "2",
        /// so the key is always a ...browse2 one. It keeps the text after the first '|', e.g.
        /// "p0|p1" gives "p1".
        /// </summary>
        public static void start_stringbr(int KindReport) //Hien thi man hinh khi thay doi cach hien thi
        {
            string r = "";
            string temp = "";
            temp = "V".Equals(strLan)
                ? (KindReport == 0 ? "Vbrowse1" : "Vbrowse2")
                : (KindReport == 0 ? "Ebrowse1" : "Ebrowse2");
            r = temp;
            r = r.Replace("1", "2");
            String[] arrStrBrowse = CommandInfo[r].ToString().Split('|');

            string_browse_F5_nt = arrStrBrowse[1];
        }

        /// <summary>
        /// Layout strings have a main part and a detail part separated by '|'. isDetail returns the
        /// detail part; otherwise the main part is returned with {0} filled in.
        /// </summary>
        public static string GetTableShow(int KindReport, bool isDetail)
        {
            string r = "";
            r = "V".Equals(strLan)
                ? (KindReport == 0 ? "Vbrowse1" : "Vbrowse2")
                : (KindReport == 0 ? "Ebrowse1" : "Ebrowse2");
            //Browse1
            String[] arrStrBrowse = CommandInfo[r].ToString().Split('|');
            if (isDetail)
                return arrStrBrowse[1];
            else
            {
                // Placeholders such as H={0} get the selected kind's display text in the current
                // language. With no selection the text is returned unformatted. Braces that are
                // not placeholders make string.Format throw.
                var columns = arrStrBrowse[0];
                var item = _frmSearch.cboKieu_bc.SelectedItem as ExComboBoxDataItem;
                if (item == null)
                    return columns;
                if (strLan == "V")
                    columns = string.Format(columns, item.DisplayText);
                else
                    columns = string.Format(columns, item.DisplayText2);
                return columns;
            }
        }

        /// <summary>
        /// Sets the dien_giai column header to the selected report kind's display text, in
        /// Vietnamese when strLan is "V".
        /// </summary>
        public static void ChangeLabel(FormBrowseDynamic brw)
        {
            var item = _frmSearch.cboKieu_bc.SelectedItem as ExComboBoxDataItem;
            foreach (var field in brw.DataGrid.FieldLayouts[0].Fields)
            {
                if (field.Name != "dien_giai") continue;
                if (strLan == "V")
                    field.Label = item.DisplayText;
                else
                    field.Label = item.DisplayText2;
            }
        }

        /// <summary>
        /// Returns strBrowse with {0} filled in from the selected report kind's display text, in
        /// the current language.
        /// </summary>
        public static string GetStingBrowse(string strBrowse)
        {
            var item = _frmSearch.cboKieu_bc.SelectedItem as ExComboBoxDataItem;
            string columns = string.Join(";", strBrowse.Split(';').Select(x =>
            {
                string[] args = x.Split(':');
                if (args.Length == 0) return x;
                if (args[0] != "dien_giai") return x;
                args = args.Select(a =>
                {
                    if (a.StartsWith("h=", StringComparison.OrdinalIgnoreCase))
                    {
                        if (strLan == "V")
                            return string.Format("H={0}", item.DisplayText);
                        else
                            return string.Format("H={0}", item.DisplayText2);
                    }
                    return a;
                }).ToArray();

                return x;
            }).ToArray());
            // With no report kind selected, the ;-joined string is returned without formatting.
            if (item == null)
                return columns;
            if (strLan == "V")
                columns = string.Format(columns, item.DisplayText);
            else
                columns = string.Format(columns, item.DisplayText2);

            return columns;
        }

    }
}
