/*
 * Runs one accounting report command. Run reads the command record for the current menu, splits
 * its parameter string into account settings and shows a search form modally. CallGridVouchers
 * runs the command's stored procedure and places the last result table in a grid browser and in
 * DataSourceReport. The browser's keys drive the rest: CTRL_R refreshes, CTRL_L reopens the search
 * form, a template change reruns the query with new columns, and F7 previews the report. All of
 * these share the static fields, so Run must set CommandInfo first, and a first load must build
 * cmd and oBrowse before any handler runs.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using JalroTra;
using System.Windows.Threading;
using LorlaNor.SM.FormBrowseDynamic;

namespace ELDELOR3TK_GG
{
	class StartUp : StartupBase
    {
        /// <summary>
        /// The tables handed to the report preview. CallGridVouchers fills it with a tbInfo copy,
        /// tbDetailBrowse and tbDetail. oBrowse_LoadTemplate replaces it with tbPh and a tbInfo
        /// copy, so F7 sees different table names depending on which ran last.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Each rebuild of DataSourceReport gets a copy of this table, not the table itself.
        /// </summary>
        public static DataTable tbInfo = new DataTable();

        /// <summary>
        /// Run sets this from the system variable M_NGAY_KY1 and M_ma_nt0 from the option M_MA_NT0.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;

        static FormLoc _frmSearch;
        /// <summary>
        /// False while the search form is open and the browse has not returned. The search form's
        /// Closing handler cancels the close only while this is false.
        /// </summary>
        private static bool browseClosed;
        static FormBrowseDynamic oBrowse;
        /// <summary>
        /// Built once on the first load. Refreshes and template loads only change parameter values,
        /// so they depend on the names added there.
        /// </summary>
        static System.Data.SqlClient.SqlCommand cmd;

        /// <summary>
        /// Stays -1 until the first load. Only the first load sets it, so a later refresh with
        /// another report kind leaves F7 using the first kind.
        /// </summary>
        static int KindStyleReport = -1;
        static DataRow CommandInfo;
        /// <summary>
        /// _TK, _TK_THUE and _TK_CK come from the command's parameter string. _TK_DU, _TK_LTDU and
        /// _TK_DU_THUE are not set by Run and reach the procedure as empty strings unless changed.
        /// </summary>
        public static string _TK_THUE, _TK, _TK_CK ;
        public static string _TK_DU = "", _TK_LTDU = "";

        public static int _NO_CO = 1;
        public static string _TK_DU_THUE = "";

        public static string strLan = string.Empty;

        public static string sqlTableView = "v_ELDELOR1TK"; 

        public override void Run()
        {
            StartupBase.Namespace = "ELDELOR3TK_GG";

            try
            {


                // Everything else reads columns from this record, so a missing record ends the run
                // here.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(145, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The application is shut down only when it runs as its own process. Under a
                    // process named ZalnoVel the host stays up.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }
                // The expected layout is tk;no_co;tk_thue with an optional fourth field for tk_ck.
                // For example "131;1;3331" gives _TK "131", _NO_CO 1, _TK_THUE "3331" and _TK_CK
                // "". Fewer than three fields, or a non-numeric second field, throws, and the
                // catch below logs the error.
                string[] arrPara = CommandInfo["parameter"].ToString().Split(';');
                _TK = arrPara[0];
                _NO_CO = Convert.ToInt16(arrPara[1]);
                _TK_THUE = arrPara[2];

                _TK_CK = "";
                if (arrPara.Length > 3) _TK_CK = arrPara[3];

                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

                // GetTableShow uses this uppercased copy. The titles use StartupBase.M_LAN
                // instead.
                strLan = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
                
                _frmSearch = new FormLoc();
                browseClosed = false;
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Blocks until the search form closes. The whole browse session runs inside this
                // call, so the shutdown below follows the end of the session.
                _frmSearch.ShowDialog();

                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Picks the browse column list by language and report kind. "V" selects Vbrowse1 or
        /// Vbrowse2, and any other language selects Ebrowse1 or Ebrowse2. For example, "E" with
        /// KindReport 1 gives Ebrowse2. A KindReport other than 0 or 1 returns an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            var tableShow = string.Empty;

            switch (strLan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            tableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            tableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;

                default:
                    switch (KindReport)
                    {
                        case 0:
                            tableShow = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            tableShow = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            return tableShow;
        }

        /// <summary>
        /// With isFirstLoad true it creates the browser and the command, wires the key handlers and
        /// shows the browser modally. With false it reuses both to reload the data in place.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string filter, int KindReport)
        {           
            try
            {
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowseDynamic(StartupBase.SysObj, "ELDELOR3TK_GG.exe", "v_ELDELOR3TK_GG");
                    

                    cmd = new System.Data.SqlClient.SqlCommand();
                    // The procedure name comes from the command record. Arguments are positional,
                    // including the four empty literals, so their order must match the procedure's
                    // parameter order.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition, @no_co, @tk, @tk_ck, @tk_du, @tk_du_lt, @tk_thue, @tk_thue_du, '', '', '', '', @Select, @Join";
                    // An empty date is sent as an empty string. Otherwise the value is formatted
                    // as eight digits, year then month then day.
                    cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate);
                    cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", EndDate);
                    cmd.Parameters.Add("@Condition", System.Data.SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@no_co", System.Data.SqlDbType.Int).Value = _NO_CO;
                    cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = _TK;
                    cmd.Parameters.Add("@tk_ck", System.Data.SqlDbType.VarChar).Value = _TK_CK;
                    cmd.Parameters.Add("@tk_du", System.Data.SqlDbType.VarChar).Value = _TK_DU;
                    cmd.Parameters.Add("@tk_du_lt", System.Data.SqlDbType.VarChar).Value = _TK_LTDU;
                    cmd.Parameters.Add("@tk_thue", System.Data.SqlDbType.VarChar).Value = _TK_THUE;
                    cmd.Parameters.Add("@tk_thue_du", System.Data.SqlDbType.VarChar).Value = _TK_DU_THUE;
                    cmd.Parameters.Add("@Select", System.Data.SqlDbType.NVarChar).Value = oBrowse.SelectedFields;
                    cmd.Parameters.Add("@Join", System.Data.SqlDbType.NVarChar).Value = oBrowse.JoinClause;

                    var dsInfo = StartupBase.SysObj.ExcuteReader(cmd);

                    DataSourceReport.Tables.Add(tbInfo.Copy());
                    // Only the last result table is used. One copy is bound to the grid as
                    // tbDetailBrowse, and a separate copy is named tbDetail for the report.
                    var tbDetail = dsInfo.Tables[dsInfo.Tables.Count - 1].Copy();
                    var tbDetailMain = dsInfo.Tables[dsInfo.Tables.Count - 1].Copy();
                    tbDetail.TableName = "tbDetailBrowse";
                    tbDetailMain.TableName = "tbDetail";

                    DataSourceReport.Tables.Add(tbDetail);
                    DataSourceReport.Tables.Add(tbDetailMain);
                    KindStyleReport = KindReport;


                    // Handlers are attached only on the first load, so refreshes do not attach
                    // duplicates.
                    oBrowse.F7 += new FormBrowseDynamic.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.LoadTemplate += oBrowse_LoadTemplate;

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    System.Windows.Controls.ToolBar myToolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as System.Windows.Controls.ToolBar;
                    oBrowse.ObrowseView = tbDetail.DefaultView;

                    // This fallback always uses the first browse list, whatever KindReport is.
                    if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                    {
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Trim();
                        }
                        else
                        {
                            oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Trim();
                        }
                    }

                    oBrowse.ObrowseView = tbDetail.DefaultView;
                    // The sort setting is queued at background priority, so it runs after the
                    // dispatcher work already queued at higher priority during loading.
                    oBrowse.frmBrw.Loaded += (s, e) =>
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.SortByOneFieldOnly; 
                        }));
                    };
                }
                else
                {
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate);
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", EndDate);
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@no_co"].Value = _NO_CO;
                    cmd.Parameters["@tk"].Value = _TK;
                    cmd.Parameters["@tk_ck"].Value = _TK_CK;
                    cmd.Parameters["@tk_du"].Value = _TK_DU;
                    cmd.Parameters["@tk_du_lt"].Value = _TK_LTDU;
                    cmd.Parameters["@tk_thue"].Value = _TK_THUE;
                    cmd.Parameters["@tk_thue_du"].Value = _TK_DU_THUE;
                    cmd.Parameters["@Select"].Value = oBrowse.SelectedFields;
                    cmd.Parameters["@Join"].Value = oBrowse.JoinClause;

                    var dsInfo = StartupBase.SysObj.ExcuteReader(cmd);
                    // The old tables must be removed first. Adding a table whose name already
                    // exists in a DataSet throws.
                    DataSourceReport.Tables.Clear();

                    DataSourceReport.Tables.Add(tbInfo.Copy());
                    var tbDetail = dsInfo.Tables[dsInfo.Tables.Count - 1].Copy();
                    var tbDetailMain = dsInfo.Tables[dsInfo.Tables.Count - 1].Copy();
                    tbDetail.TableName = "tbDetailBrowse";
                    tbDetailMain.TableName = "tbDetail";

                    // The grid gets tbDetail itself, while the report gets copies, so the grid and
                    // the report data are separate objects.
                    oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
                    DataSourceReport.Tables.Add(tbDetail.Copy());
                    DataSourceReport.Tables.Add(tbDetailMain.Copy());


                    // Summaries are cleared and rebuilt for the new source so that old definitions
                    // are not kept.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    // Selecting the first row is queued until the grid has processed the new
                    // source. An empty result skips it.
                    if (oBrowse.DataGrid.Records.Count > 0)
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];

                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }

                }

                if (isFirstLoad)
                {
                    oBrowse.SetRowColorByTag("TAG", "0");
                    oBrowse.frmBrw.LanguageID = "ELDELOR3TK_GG_1";
                    oBrowse.ShowDialog();
                    // Set before closing the search form so its Closing handler lets the close go
                    // through, which ends the ShowDialog in Run.
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reruns the saved command with the template's select and join, rebuilds the grid layout
        /// from vbrowse and lists any vbrowse columns that the result lacks.
        /// </summary>
        private static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            cmd.Parameters["@Select"].Value = select;
            cmd.Parameters["@Join"].Value = join;

            // Copied before the DataSet is replaced, because the new DataSet would otherwise lose
            // it.
            var tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
            DataSourceReport = new DataSet();
            var dsInfo = StartupBase.SysObj.ExcuteReader(cmd);

            var tbDetail = dsInfo.Tables[dsInfo.Tables.Count - 1].Copy();
            tbDetail.TableName = "tbDetail";

            var tbDetailh = tbDetail.Copy();
            tbDetailh.TableName = "tbPh";
           
            DataSourceReport = new DataSet();
            DataSourceReport.Tables.Add(tbDetailh);
            DataSourceReport.Tables.Add(tbInfo.Copy());

            // Clearing first makes the new layout FieldLayouts[0], which the summary code below
            // uses.
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            var fl = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, tbDetail);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);

            oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;

            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            // vbrowse entries are separated by ';' and each entry's name comes before ':'. For
            // example, "ma_kh:100;ten_kh:200" checks ma_kh and ten_kh, and if ten_kh is not a
            // result column the message shows "ten_kh".
            var arrCol = vbrowse.Split(';');
            var arrCol1 = arrCol.Select(x => x.Split(':')[0]).ToArray();
            var arrCol2 = arrCol1.Where(x => !tbDetail.Columns.Contains(x)).ToArray();


            if (arrCol2.Any()) MessageBox.Show(string.Join(",", arrCol2));
        }

        static void oBrowse_CTRL_R(object sender, System.EventArgs e)
        {
            // Refreshes with the search form's current filter, dates and report kind without
            // reopening the form.
            var filter = _frmSearch.GetFilter();
            var kindReport = System.Convert.ToInt16(_frmSearch.cbMauBaoCao2.Value); ;
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, filter, kindReport);
        }

        static void oBrowse_CTRL_L(object sender, System.EventArgs e)
        {
            // Clearing isFirstLoad on the form and showing it again lets a new search reload the
            // open browser instead of creating another.
            _frmSearch.isFirstLoad = false;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Visibility = Visibility.Visible;

            // A handler is added on every press. They all do the same thing, so while the browse
            // is open the form is hidden rather than closed and can be shown again.
            _frmSearch.Closing += (ss, ee) => {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_F7(object sender, System.EventArgs e)
        {
            // Previews with the command's report file and the report kind saved at the first load.
            SmReport.ReportManager ReportManager = new SmReport.ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            ReportManager.Preview(DataSourceReport);
        }
    }
}
