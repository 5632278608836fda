/*
 * Runs a report with a drill-down. Run reads the command row and its semicolon-separated account
 * parameters, then shows the search form. CallGridVouchers runs the command's stored procedure,
 * keeps the last two result sets as tbDetail (the main grid) and tbDetailF5 (the drill-down rows),
 * and shows the main grid in a FormBrowseDynamic. _CHI_TIET selects one of four breakdowns, which
 * decides the browse definition, the template lookups and the key column used by F5. A first load
 * creates the grid and wires its key handlers, and later loads through CTRL_R reuse that grid and
 * the same SqlCommand. F5 opens the rows behind the selected record, F7 previews DataSourceReport,
 * CTRL_L shows the search form again, and all state sits in static fields shared by these
 * handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections;
using System.Collections.Generic;
using JalroTra;
using LorlaNor;
using System.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FormBrowseDynamic;
using SmErrorLib;
using SmReport;
using System.Data.SqlClient;
using System.Text;
namespace ELDELOR1TK_TH
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Report source passed to the F7 preview. Each load fills it in the order tbInfo copy,
        /// tbDetailF5, tbDetail. oBrowse_LoadTemplate replaces it with a new DataSet.
        /// </summary>
        public static System.Data.DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Copied into DataSourceReport on every load. oBrowse_LoadTemplate looks it up by the name
        /// "tbInfo", so that lookup only works if the table carries that name.
        /// </summary>
        public static System.Data.DataTable tbInfo = new DataTable();
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        /// <summary>
        /// Search dialog created in Run. CTRL_R reads the filter, dates and template choice from
        /// it, and CTRL_L shows it again after hiding.
        /// </summary>
        static FormLoc _frmSearch;
        public static string _TK_DU = "";
        public static int _NO_CO = 1;
        /// <summary>
        /// Breakdown selector, from 1 to 4. It picks the FormBrowseDynamic source, the template
        /// procedure name, the pipe segment of the browse strings and the F5 key column. Any other
        /// value leaves the switches without a match.
        /// </summary>
        public static int _CHI_TIET = 1;
        /// <summary>
        /// Set by GetTableShow to a short code for the breakdown and passed to the ReportManager in
        /// F7.
        /// </summary>
        public static string NH_BC = "";
        /// <summary>
        /// Template kind chosen on the search form. It stays -1 until the first CallGridVouchers,
        /// and F5 and F7 read it later.
        /// </summary>
        static int KindStyleReport = -1;
        private static FormBrowseDynamic oBrowse;
        /// <summary>
        /// Drill-down window opened by F5. A new instance is built on each press.
        /// </summary>
        public static FormBrowse oBrowse_ct;
        /// <summary>
        /// Command row for this menu. It supplies the procedure name, the titles, the parameter
        /// string, the browse definitions and the report file.
        /// </summary>
        public static DataRow CommandInfo;
        public static string parameter = "";
        public static string strLan = string.Empty;
        public static string _TK = "",
            _TK_THUE = "",
            _TK_LTDU = "",
            _TK_DU_THUE = "";
        /// <summary>
        /// Created once on the first load with all sixteen parameters. Later loads and
        /// oBrowse_ReLoadDataSource only change parameter values, so they need a first load to have
        /// run.
        /// </summary>
        private static SqlCommand cmd;


        public override void Run()
        {
            try
            {
                // Set before any other base-class call so later lookups run under this report's
                // namespace.
                StartupBase.Namespace = "ELDELOR1TK_TH";
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // With no command row there is nothing to run, so the process ends after the
                // message.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    Environment.Exit(0);
                    return;
                }
                // The parameter string must hold at least six ';' segments. The order is account,
                // tax account, then s[2]..s[5] into Tk_gv, Tk_tl, Tk_ck and Tk_gg. Fewer segments
                // throw here and end in the catch below.
                string[] s = CommandInfo["parameter"].ToString().Split(';');
                _TK = s[0];
                _TK_THUE = s[1];
                Tk_gv = s[2];
                Tk_ck = s[4];
                Tk_tl = s[3];
                Tk_gg = s[5];

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // Upper-cased so start_stringbr's comparison with "V" matches whatever case the
                // option holds.
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();

                _frmSearch = new FormLoc();
                _frmSearch.Title =
                          SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Blocks until the search form closes. The report grid is opened from within this
                // modal loop.
                _frmSearch.ShowDialog();
                
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Reached after success or a logged error alike, so the process always ends when the
            // search dialog returns.
            Environment.Exit(0);
        }

        /// <summary>
        /// Set by oBrowse_ReLoadDataSource and read by oBrowse_LoadTemplate, so a template change
        /// works on the rows of the last reload.
        /// </summary>
        private static DataTable tbDetail = null;
        private static DataTable tbDetailF5 = null;

        /// <summary>
        /// Drill-down browse definition, filled by start_stringbr and used by F5 when Ktra_mau
        /// returns false.
        /// </summary>
        public static string string_browse_F5_nt = "";
        private static string _Select = "";
        private static string _Join = "";

        public static string sqlTableView = "V_ELDELOR1F_TK_TH";
        /// <summary>
        /// Loads or reloads the main grid. With isFirstLoad true it creates the browse and the
        /// command, wires the handlers and shows the grid modally. With false it reuses both,
        /// applies the chosen template and rebinds the grid. StartDate and EndDate must be DateTime
        /// values or empty-printing objects, and KindReport picks the template kind.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string filter, int KindReport)
        {
            try
            {
                DataTable tbDetail;

                if (isFirstLoad)
                {
                    // Each breakdown gets its own browse definition. The executable and view names
                    // are passed to FormBrowseDynamic as they stand.
                    switch (_CHI_TIET)
                    {
                        case 1:
                            oBrowse = new FormBrowseDynamic(SysObj, "ELDELOR1F_TK_KH.exe", "v_ELDELOR1F_TK_KH");
                            break;
                        case 2:
                            oBrowse = new FormBrowseDynamic(SysObj, "ELDELOR1F_TK_VV.exe", "v_ELDELOR1F_TK_VV");
                            break;
                        case 3:
                            oBrowse = new FormBrowseDynamic(SysObj, "ELDELOR1F_TK_BP.exe", "v_ELDELOR1F_TK_BP");
                            break;
                        case 4:
                            oBrowse = new FormBrowseDynamic(SysObj, "ELDELOR1F_TK_NX.exe", "v_ELDELOR1F_TK_NX");
                            break;
                    }
                    cmd = new SqlCommand();

                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition, @no_co, @tk, @tk_du, @Tk_ck, @tk_du_lt, @tk_thue, @tk_thue_du, @tk_gv, @tk_tl, @tk_gg, @chi_tiet, @Select, @Join";
                    // An empty date goes to the procedure as "". Any other date is cast to
                    // DateTime and sent as an eight-digit yyyyMMdd string.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@no_co", SqlDbType.Int).Value = _NO_CO;
                    // Breakdown 4 always runs on account "131". When _TK is already "131" the
                    // value is unchanged.
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = (_CHI_TIET == 4 && _TK != "131") ? "131" : _TK;
                    cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = _TK_DU;
                    cmd.Parameters.Add("@chi_tiet", SqlDbType.Int).Value = _CHI_TIET;
                    cmd.Parameters.Add("@tk_du_lt", SqlDbType.VarChar).Value = _TK_LTDU;
                    cmd.Parameters.Add("@tk_thue", SqlDbType.VarChar).Value = _TK_THUE;
                    cmd.Parameters.Add("@tk_thue_du", SqlDbType.VarChar).Value = _TK_DU_THUE;
                    cmd.Parameters.Add("@Tk_ck", SqlDbType.VarChar).Value = Tk_ck;
                    cmd.Parameters.Add("@Tk_gv", SqlDbType.VarChar).Value = Tk_gv;
                    cmd.Parameters.Add("@Tk_tl", SqlDbType.VarChar).Value = Tk_tl;
                    cmd.Parameters.Add("@Tk_gg", SqlDbType.VarChar).Value = Tk_gg;
                    cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = oBrowse.SelectedFields;
                    cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = oBrowse.JoinClause;
                    // The procedure must return at least two result sets. The last one becomes
                    // tbDetail and the one before it becomes tbDetailF5, and any earlier sets are
                    // dropped with ds.
                    using (DataSet ds = SysObj.ExcuteReader(cmd))
                    {
                        DataSourceReport.Tables.Add(tbInfo.Copy());
                        tbDetail = ds.Tables[ds.Tables.Count - 1];
                        DataTable tbDetailF5 = ds.Tables[ds.Tables.Count - 2];
                        // A DataTable can belong to only one DataSet, so both tables are removed
                        // from ds before they are added to DataSourceReport.
                        ds.Tables.Remove(tbDetailF5);
                        ds.Tables.Remove(tbDetail);
                        tbDetail.TableName = "tbDetail";
                        tbDetailF5.TableName = "tbDetailF5";
                        DataSourceReport.Tables.Add(tbDetailF5);
                        DataSourceReport.Tables.Add(tbDetail);
                    }
                    KindStyleReport = KindReport;
                    // Also sets NH_BC for the F7 report. The layout picked here is replaced below
                    // when a stored template exists.
                    arrStrBrowse1 = GetTableShow(KindStyleReport, 0);

                    // Finds this report's templates in the current language that are either
                    // default or assigned to the current user through dmbcuser.
                    SqlCommand cmdTable =new SqlCommand("select * from dynamicreport where [procedure] LIKE 'ELDELOR1FTK.exe' AND ([default] = 1 OR EXISTS (SELECT 1 FROM dmbcuser WHERE ma_file LIKE 'ELDELOR1FTK.exe' AND user_name LIKE @user_name AND id = dynamicreport.id)) AND lan = @lan");
                    cmdTable.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    cmdTable.Parameters.Add("@lan", SqlDbType.NVarChar).Value = M_LAN;

                    DataTable tbTable = SysObj.ExcuteReader(cmdTable).Tables[0];
                    if (tbTable.Rows.Count >= 1)
                    {
                        int index = 0;
                        for (int i = 0; i < tbTable.Rows.Count; i++)
                        {
                            // Picks the last row whose default is 0, and row 0 when there is none.
                            // For default values 1, 0, 1, 0 the index ends at 3. For 1, 1 it stays
                            // 0.
                            if (Convert.ToInt16(tbTable.Rows[i]["default"]) == 0)
                            {
                                index = i;
                            }
                        }
                        _Select = tbTable.Rows[index]["select_cols"].ToString();
                        _Join = tbTable.Rows[index]["join_clauses"].ToString();
                        arrStrBrowse1 = tbTable.Rows[index]["browse"].ToString();
                    }

                    // Removes the stt and ma_kh columns, the customer-name aliases and every "a."
                    // prefix, leaving the value columns. For example "a.stt,a.ma_kh,a.x,a.y"
                    // becomes "x,y".
                    string[] arrStrField = oBrowse.SelectedFields.Replace("a.stt,", "").Replace("a.ma_kh,", "").Replace("dmkh_ma_kh.ten_kh as ma_kh_ten_kh, ", "").Replace("dmkh_ma_kh.ten_kh2 as ma_kh_ten_kh2, ", "")
                        .Replace("a.", "").Split(',');
                    bool findvalue = false;
                    // Only the customer breakdown drops rows here. A row is deleted when every
                    // listed value column parses to 0.
                    if (_CHI_TIET == 1)
                    {
                        foreach (DataRow row in tbDetail.Rows)
                        {
                            findvalue = false;
                            for (int i = 0; i < arrStrField.Length; i++)
                            {
                                // Each listed column must exist in tbDetail and hold text that
                                // decimal.Parse accepts. An empty or non-numeric cell throws and
                                // ends the load in the catch at the bottom.
                                if (decimal.Parse(row[arrStrField[i].Trim()].ToString()) != 0)
                                {
                                    findvalue = true;
                                    break;
                                }
                            }

                            if (!findvalue)
                                row.Delete();
                        }

                        // Commits the deletions, so the Rows collection below holds only the kept
                        // rows before they are numbered.
                        tbDetail.AcceptChanges();

                        int so_stt = 1;
                        for (int i = 0; i <= tbDetail.Rows.Count - 1; i++)
                        {
                            // Renumbers the kept rows 1, 2, 3… in their current order, so gaps
                            // left by the removal disappear.
                            tbDetail.Rows[i]["stt"] = so_stt.ToString();
                            so_stt++;
                        }


                    }
                    // Handlers are attached only on the first load. Reloads through CTRL_R reuse
                    // this oBrowse, so each key keeps a single subscription.
                    oBrowse.F5 += oBrowse_F5;
                    


                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.LoadTemplate += oBrowse_LoadTemplate;
                    oBrowse.ReLoadDataSource += oBrowse_ReLoadDataSource;

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title =
                      SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    ToolBarTray tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBarTray;

                    // Falls back to the command's language-specific browse definition only when
                    // FormBrowseDynamic brought none of its own.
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

                    // The sort mode is set through a Background-priority dispatch after Loaded, so
                    // it is applied once the window has finished loading its grid.
                    oBrowse.frmBrw.Loaded += (s, e) =>
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                       () =>
                       {
                           oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.SortByOneFieldOnly;
                       }
                       ));
                    };
                }
                else
                {
                    // Reloads keep the existing oBrowse and set the static procedure and view
                    // names instead. With a value outside 1 to 4 the names from the previous run
                    // stay in place.
                    switch (_CHI_TIET)
                    {
                        case 1:
                            FormBrowseDynamic.procedure = "ELDELOR1F_TK_KH.exe";
                            FormBrowseDynamic.ten_bang = "v_ELDELOR1F_TK_KH";
                            break;
                        case 2:
                            FormBrowseDynamic.procedure = "ELDELOR1F_TK_VV.exe";
                            FormBrowseDynamic.ten_bang = "v_ELDELOR1F_TK_VV";
                            break;
                        case 3:
                            FormBrowseDynamic.procedure = "ELDELOR1F_TK_BP.exe";
                            FormBrowseDynamic.ten_bang = "v_ELDELOR1F_TK_BP";
                            break;
                        case 4:
                            FormBrowseDynamic.procedure = "ELDELOR1F_TK_NX.exe";
                            FormBrowseDynamic.ten_bang = "v_ELDELOR1F_TK_NX";
                            break;
                    }
                    KindStyleReport = KindReport;
                    arrStrBrowse1 = GetTableShow(KindStyleReport, 0);

                    // Same template lookup as the first load, but for the current breakdown's
                    // procedure. The name comes from the switch above, not from user input.
                    SqlCommand cmdTable = new SqlCommand("select * from dynamicreport where [procedure] LIKE '" + FormBrowseDynamic.procedure + "' AND ([default] = 1 OR EXISTS (SELECT 1 FROM dmbcuser WHERE ma_file LIKE '" + FormBrowseDynamic.procedure + "' AND user_name LIKE @user_name AND id = dynamicreport.id)) AND lan = @lan");
                    cmdTable.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    cmdTable.Parameters.Add("@lan", SqlDbType.NVarChar).Value = M_LAN;

                    DataTable tbTable = SysObj.ExcuteReader(cmdTable).Tables[0];
                    if (tbTable.Rows.Count >= 1)
                    {
                        int index = 0;
                        for (int i = 0; i < tbTable.Rows.Count; i++)
                        {
                            if (Convert.ToInt16(tbTable.Rows[i]["default"]) == 0)
                            {
                                index = i;
                            }
                        }
                        // On reload the chosen template is pushed into the browse itself, so
                        // @Select and @Join below carry its columns and joins.
                        oBrowse.SelectedFields = _Select = tbTable.Rows[index]["select_cols"].ToString();
                        oBrowse.JoinClause = _Join = tbTable.Rows[index]["join_clauses"].ToString();
                        oBrowse.BrowseFields = tbTable.Rows[index]["browse"].ToString();
                        arrStrBrowse1 = tbTable.Rows[index]["browse"].ToString();
                    }



                    // Parameters are addressed by the names created on the first load. A reload
                    // before any first load finds cmd still null and ends in the catch.
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@no_co"].Value = _NO_CO;
                    cmd.Parameters["@tk"].Value = (_CHI_TIET == 4 && _TK != "131") ? "131" : _TK;
                    cmd.Parameters["@tk_du"].Value = _TK_DU;
                    cmd.Parameters["@chi_tiet"].Value = _CHI_TIET;
                    cmd.Parameters["@tk_du_lt"].Value = _TK_LTDU;
                    cmd.Parameters["@tk_thue"].Value = _TK_THUE;
                    cmd.Parameters["@tk_thue_du"].Value = _TK_DU_THUE;
                    cmd.Parameters["@Tk_ck"].Value = Tk_ck;
                    cmd.Parameters["@Tk_gv"].Value = Tk_gv;
                    cmd.Parameters["@Tk_tl"].Value = Tk_tl;
                    cmd.Parameters["@Tk_gg"].Value = Tk_gg;
                    cmd.Parameters["@Select"].Value = oBrowse.SelectedFields;
                    cmd.Parameters["@Join"].Value = oBrowse.JoinClause;

                    using (DataSet ds = SysObj.ExcuteReader(cmd))
                    {
                        // Cleared first because DataSourceReport already holds tables named
                        // tbDetail and tbDetailF5, and table names in a DataSet must be unique.
                        DataSourceReport.Tables.Clear();
                        DataSourceReport.Tables.Add(tbInfo.Copy());
                        tbDetail = ds.Tables[ds.Tables.Count - 1];
                        DataTable tbDetailF5 = ds.Tables[ds.Tables.Count - 2];
                        ds.Tables.Remove(tbDetailF5);
                        ds.Tables.Remove(tbDetail);
                        tbDetail.TableName = "tbDetail";
                        tbDetailF5.TableName = "tbDetailF5";
                        DataSourceReport.Tables.Add(tbDetailF5);
                        DataSourceReport.Tables.Add(tbDetail);

                        // The old layout is dropped and a new one is built from arrStrBrowse1
                        // against the new table, since the template may have changed the columns.
                        oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                        FieldLayout fieldLayout1 = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, arrStrBrowse1, tbDetail);
                        oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fieldLayout1);

                        string[] arrStrField = oBrowse.SelectedFields.Replace("a.stt,", "").Replace("a.ma_kh,", "").Replace("dmkh_ma_kh.ten_kh as ma_kh_ten_kh, ", "").Replace("dmkh_ma_kh.ten_kh2 as ma_kh_ten_kh2, ", "")
                            .Replace("a.", "").Split(',');
                        bool findvalue = false;
                        if (_CHI_TIET == 1)
                        {
                            foreach (DataRow row in tbDetail.Rows)
                            {
                                findvalue = false;
                                for (int i = 0; i < arrStrField.Length; i++)
                                {
                                    if (decimal.Parse(row[arrStrField[i].Trim()].ToString()) != 0)
                                    {
                                        findvalue = true;
                                        break;
                                    }
                                }

                                if (!findvalue)
                                    row.Delete();
                            }

                            tbDetail.AcceptChanges();

                            int so_stt = 1;
                            for (int i = 0; i <= tbDetail.Rows.Count - 1; i++)
                            {
                                tbDetail.Rows[i]["stt"] = so_stt.ToString();
                                so_stt++;
                            }


                        }

                        oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
                        // Summaries from the old layout are cleared before UpdateSumaryFields
                        // builds them for the current fields.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();

                        // arrStrBrowse1 is a list of "column:settings" items joined by ';'. Each
                        // name before ':' that tbDetail lacks is listed in a message. For
                        // "a:x;b:y" with only column a present, the message shows "b".
                        string[] arr1 = arrStrBrowse1.Split(';');
                        string[] arr2 = (from x in arr1 select x.Split(':')[0]).ToArray<string>();
                        var tt = arr2.Where(x => !tbDetail.Columns.Contains(x)).ToArray<string>();
                        if (tt.Any()) 
                        {
                            MessageBox.Show(string.Join(",",  tt));
                        }
                    }


                }
                // After a reload the first record becomes active, which gives F5 a selection right
                // away. An empty result leaves the selection alone.
                if (!isFirstLoad && tbDetail.Rows.Count > 0)
                {
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ELDELOR1TK_TH_1";
                    // Blocks until the browse closes. Closing _frmSearch then lets Run's
                    // ShowDialog return and the process exit.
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
        /// Returns a string with the same characters as source. A null source yields an empty
        /// string, because StringBuilder treats null as empty.
        /// </summary>
        public static string ReloadString(string source)
        {
            StringBuilder builder = new StringBuilder(source);
            return builder.ToString();
        }

        /// <summary>
        /// Reruns the stored command with new select and join lists, keeping all other parameters
        /// from the last load. It stores the last two result sets in the static fields and binds
        /// the grid to a copy of tbDetail.
        /// </summary>
        static void oBrowse_ReLoadDataSource(string select, string join)
        {
            cmd.Parameters["@Select"].Value = select;
            cmd.Parameters["@Join"].Value = join;
            DataSet ds = SysObj.ExcuteReader(cmd);
            tbDetail = ds.Tables[ds.Tables.Count - 1];
            tbDetailF5 = ds.Tables[ds.Tables.Count - 2];
            ds.Tables.Remove(tbDetailF5);
            ds.Tables.Remove(tbDetail);
            tbDetail.TableName = "tbDetail";
            tbDetailF5.TableName = "tbDetailF5";

            // The grid shows a copy, so changes made through it do not reach the static tbDetail
            // that oBrowse_LoadTemplate later reads.
            oBrowse.frmBrw.oBrowse.DataSource = tbDetail.Copy().DefaultView;

        }

        /// <summary>
        /// Applies a template chosen in the browse. It rebuilds DataSourceReport from tbInfo and
        /// the static tables, builds a layout from vbrowse, drops all-zero rows, renumbers stt and
        /// rebinds the grid. It then lists any vbrowse column that tbDetail lacks.
        /// </summary>
        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            // tbInfo is copied out before DataSourceReport is replaced, because the new DataSet
            // starts empty.
            DataTable tb = DataSourceReport.Tables["tbInfo"].Copy();
            DataSourceReport = new DataSet();
            DataSourceReport.Tables.Add(tb.Copy());
            DataSourceReport.Tables.Add(tbDetailF5);
            DataSourceReport.Tables.Add(tbDetail);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            // The layout is built against a copy, which carries the same columns as tbDetail.
            FieldLayout fieldLayout1 = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, tbDetail.Copy());
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fieldLayout1);

            // Besides the stt and customer columns, this also strips the key and name columns of
            // the other three breakdowns, so only value columns are tested below.
            string[] arrStrField = (oBrowse.SelectedFields.Replace("a.stt,", "").Replace("a.ma_kh,", "").Replace("dmkh_ma_kh.ten_kh as ma_kh_ten_kh, ", "").Replace("dmkh_ma_kh.ten_kh2 as ma_kh_ten_kh2, ", "")
                     .Replace("a.ma_bp,", "").Replace("dmbp_ma_bp.ten_bp as ma_bp_ten_bp, ", "").Replace("dmbp_ma_bp.ten_b2p as ma_bp_ten_bp2, ", "")
                     .Replace("a.ma_vv,", "").Replace("dmvv_ma_vv.ten_vv as ma_vv_ten_vv, ", "").Replace("dmvv_ma_vv.ten_vv2 as ma_vv_ten_vv2, ", "")
                     .Replace("a.tk_du_dt,", "").Replace("dmtk_tk_du_dt.ten_tk as tk_du_dt_ten_tk, ", "").Replace("dmtk_tk_du_dt.ten_tk2 as tk_du_dt_ten_tk2, ", "")
                     .Replace("a.", "")).Split(',');
            bool findvalue = false;
            // Unlike the load path, this check runs for every breakdown. Like it, it looks at the
            // value fields in arrStrField, and a row is removed when none holds a non-zero value.
            foreach (DataRow row in tbDetail.Rows)
            {
                findvalue = false;
                for (int i = 0; i < arrStrField.Length; i++)
                {
                    if (decimal.Parse(row[arrStrField[i].Trim()].ToString()) != 0)
                    {
                        findvalue = true;
                        break;
                    }
                }

                if (!findvalue)
                    row.Delete();
            }
            tbDetail.AcceptChanges();
            int so_stt = 1;
            for (int i = 0; i <= tbDetail.Rows.Count - 1; i++)
            {
                tbDetail.Rows[i]["stt"] = so_stt.ToString();
                so_stt++;
            }
            oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            string[] arr1 = vbrowse.Split(';');
            string[] arr2 = (from x in arr1 select x.Split(':')[0]).ToArray<string>();

            var tt = arr2.Where(x => !tbDetail.Columns.Contains(x)).ToArray<string>();
            if (tt.Any())
            {
                MessageBox.Show(string.Join(",", tt));
            }
        }

        /// <summary>
        /// Picks one template row for the current breakdown and language and returns false when its
        /// mau is 1. A mau of 0 or any other number returns true.
        /// </summary>
        public static bool Ktra_mau()
        {
            bool kq = true;
            string M_LAN = StartupBase.M_LAN;
            string UserName = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            string sql = "";

            if (_CHI_TIET == 1)
            {
                // The LEFT JOIN keeps every template. ORDER BY ISNULL(b.id, -1) DESC puts one
                // assigned to this user ahead of the rest, and [default] DESC then prefers the
                // default, so TOP 1 returns the user's choice, else a default.
                sql = @"select TOP 1 a.*
from dynamicreport a
	LEFT JOIN dmbcuser b
		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name where a.[procedure] LIKE 'ELDELOR1F_TK_KH.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            }


            if (_CHI_TIET == 2)
            {
                sql = @"select TOP 1 a.*
from dynamicreport a
	LEFT JOIN dmbcuser b
		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name where a.[procedure] LIKE 'ELDELOR1F_TK_VV.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            }


            if (_CHI_TIET == 3)
            {
                sql = @"select TOP 1 a.*
from dynamicreport a
	LEFT JOIN dmbcuser b
		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name where a.[procedure] LIKE 'ELDELOR1F_TK_BP.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            }


            if (_CHI_TIET == 4)
            {
                sql = @"select TOP 1 a.*
from dynamicreport a
	LEFT JOIN dmbcuser b
		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name where a.[procedure] LIKE 'ELDELOR1F_TK_NX.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            }



            SqlCommand cmdTable = new SqlCommand(sql);
            cmdTable.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = UserName;
            cmdTable.Parameters.Add("@lan", SqlDbType.NVarChar).Value = M_LAN;

            // At least one template row must exist for the breakdown. An empty result makes
            // Rows[0] throw, which the caller's catch in F5 logs.
            DataTable tbTable = SysObj.ExcuteReader(cmdTable).Tables[0];

            string ten_dstruong = tbTable.Rows[0]["ten_dstruong"].ToString();
            // mau must hold an integer. Non-numeric text makes int.Parse throw.
            int mau = int.Parse(tbTable.Rows[0]["mau"].ToString());

            if (mau == 1)
            {
                return false;
            }
            else if (mau == 0)
            {
                return true;
            }

            return kq;
        }

        /// <summary>
        /// Opens the drill-down for the active record. It filters tbDetailF5 to the record's key,
        /// builds a title, chooses the browse definition through Ktra_mau, numbers the detail rows
        /// and shows them modally.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // Only a data record can be drilled into. Group or summary rows return here
                    // without opening anything.
                    if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                        return;
                    string MANV = string.Empty;
                    string TenNVBH = string.Empty;
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                    return;
                }

                try
                {
                    DataRecord drSelected = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                    if (drSelected == null) return;

                    if (drSelected != null)
                    {
                        string string_title = "";

                        string MA_DT = "";
                        string TEN_DT = "";

                        switch (_CHI_TIET)
                        {
                            case 1:
                                // The filter compares the detail table's key column with the
                                // selected row's value placed in single quotes. With no wildcard
                                // in the value, LIKE acts as an exact match.
                                DataSourceReport.Tables["tbDetailF5"].DefaultView.RowFilter = "ma_kh Like '" + (drSelected.DataItem as DataRowView)["ma_kh"].ToString() +
                                    "'";
                                MA_DT = (drSelected.DataItem as DataRowView)["ma_kh"].ToString().Trim();
                                TEN_DT = (drSelected.DataItem as DataRowView)["ten_kh"].ToString();

                                string_title = "Chi tiet ps cua khach hang: " + MA_DT + " - " + TEN_DT;
                                // An "E" language switches the title to English and uses the row's
                                // second-name column.
                                if (StartupBase.M_LAN.Equals("E"))
                                {
                                    string_title = "Customer details: " + MA_DT + " - " + (drSelected.DataItem as DataRowView)["ten_kh2"].ToString();
                                }
                                break;
                            case 2:
                                DataSourceReport.Tables["tbDetailF5"].DefaultView.RowFilter = "ma_vv Like '" + (drSelected.DataItem as DataRowView)["ma_vv"].ToString() +
                                    "'";
                                MA_DT = (drSelected.DataItem as DataRowView)["ma_vv"].ToString().Trim();
                                TEN_DT = (drSelected.DataItem as DataRowView)["ten_vv"].ToString();

                                string_title = "Chi tiet ps cua du an: " + MA_DT + " - " + TEN_DT;
                                if (StartupBase.M_LAN.Equals("E"))
                                {
                                    string_title = "Project details: " + MA_DT + " - " + (drSelected.DataItem as DataRowView)["ten_vv2"].ToString();
                                }
                                break;
                            case 3:
                                DataSourceReport.Tables["tbDetailF5"].DefaultView.RowFilter = "ma_bp Like '" + (drSelected.DataItem as DataRowView)["ma_bp"].ToString() +
                                    "'";
                                MA_DT = (drSelected.DataItem as DataRowView)["ma_bp"].ToString().Trim();
                                TEN_DT = (drSelected.DataItem as DataRowView)["ten_bp"].ToString();

                                string_title = "Chi tiet ps cua NVBH: " + MA_DT + " - " + TEN_DT;
                                if (StartupBase.M_LAN.Equals("E"))
                                {
                                    string_title = "Saleman details: " + MA_DT + " - " + (drSelected.DataItem as DataRowView)["ten_bp2"].ToString();
                                }
                                break;
                            case 4:
                                DataSourceReport.Tables["tbDetailF5"].DefaultView.RowFilter = "tk_du_dt Like '" + (drSelected.DataItem as DataRowView)["tk_du_dt"].ToString() +
                                    "'";
                                MA_DT = (drSelected.DataItem as DataRowView)["tk_du_dt"].ToString().Trim();
                                TEN_DT = (drSelected.DataItem as DataRowView)["ten_du_dt"].ToString();

                                string_title = "Chi tiet ps cua tk: " + MA_DT + " - " + TEN_DT;
                                if (StartupBase.M_LAN.Equals("E"))
                                {
                                    string_title = "Account details: " + MA_DT + " - " + (drSelected.DataItem as DataRowView)["ten_du_dt2"].ToString();
                                }
                                break;
                        }

                        // Fills string_browse_F5_nt before Ktra_mau decides whether that
                        // definition or GetTableShow's detail definition is used.
                        start_stringbr(KindStyleReport);
                        if (!Ktra_mau())
                        {
                            oBrowse_ct = new FormBrowse(SysObj, DataSourceReport.Tables["tbDetailF5"].DefaultView, string_browse_F5_nt);
                            oBrowse_ct.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        }
                        else
                        {
                            // Ktra_mau returned true here, which means a template mau of 0 or any
                            // value other than 1.
                            oBrowse_ct = new FormBrowse(SysObj, DataSourceReport.Tables["tbDetailF5"].DefaultView, GetTableShow(KindStyleReport, 1));
                            oBrowse_ct.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        }

                        oBrowse_ct.frmBrw.Title = string_title;

                        int stt = 0;
                        string ma_chung_t = "";

                        // Walks the filtered view in its current order. The first row of each run
                        // of equal stt_rec gets the next number and the rows after it get DBNull.
                        // For stt_rec A, A, B the values become 1, null, 2.
                        foreach (DataRowView r in DataSourceReport.Tables["tbDetailF5"].DefaultView)
                        {
                            if (r["stt_rec"].ToString() == ma_chung_t)
                            {
                                r["stt"] = DBNull.Value;
                            }
                            else
                            {
                                ma_chung_t = r["stt_rec"].ToString();
                                stt++;
                                r["stt"] = stt;
                            }

                        }
                        oBrowse_ct.frmBrw.LanguageID = "ELDELOR1TK_TH_2";
                        oBrowse_ct.ShowDialog();
                    }

                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Re-runs the report with the filter, date range and template now on the search form,
        /// reusing the open grid through the reload path.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string string_filter = _frmSearch.GetFilter();
            ValueEditor mau = _frmSearch.cbMauBaoCao2;
            int Mau_bc = Convert.ToInt16(mau.Value);
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, string_filter.ToString(), Convert.ToInt16(Mau_bc));
        }


        /// <summary>
        /// Shows the hidden search form again with its filter grid restored for another query.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            DataView dataView = ((DataPresenterBase)_frmSearch.GridSearch.GrdSearch).DataSource as DataView;
            // Sorting by orders keeps the filter rows in their configured sequence after missing
            // rows are added.
            dataView.Sort = "orders";
            // Adds each row from tk_adv1 whose trimmed column_id is not already present, so
            // repeated CTRL_L presses do not duplicate rows.
            foreach (DataRow dataRow in tk_adv1)
                if (!Enumerable.Cast<DataRowView>((IEnumerable)dataView).Any<DataRowView>((Func<DataRowView, bool>)(x => x["column_id"].ToString().Trim() == dataRow["column_id"].ToString().Trim())))
                    dataView.Table.Rows.Add(dataRow.ItemArray);
            dataView.Table.AcceptChanges();
            // Reapplies the row filter kept in tbfilter, because adding rows does not restore the
            // view's filter.
            dataView.RowFilter = tbfilter.DefaultView.RowFilter;
            _frmSearch.Visibility = Visibility.Visible;
            ((DispatcherObject)_frmSearch).Dispatcher.BeginInvoke(new Action(() => _frmSearch.txtLoaiBK.Focus()), DispatcherPriority.Background, new object[0]);
            ((Window)_frmSearch).Closing += (s, ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }



        /// <summary>
        /// Previews the report file from the command row using the stored template kind and NH_BC.
        /// DataSourceReport is passed by ref both before and after the preview, so those calls may
        /// replace it.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager reportManager = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, NH_BC);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            reportManager.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Picks the drill-down definition for the current breakdown. Replacing "1" with "2" always
        /// turns the key into the second browse column. For KindReport 0 and "V", "Vbrowse1"
        /// becomes "Vbrowse2".
        /// </summary>
        public static void start_stringbr(int KindReport)
        {
            string key = ("V".Equals(strLan) ? (KindReport == 0 ? "Vbrowse1" : "Vbrowse2") : (KindReport == 0 ? "Ebrowse1" : "Ebrowse2"));

            string key2 = key;
            key2 = key2.Replace("1", "2");
            // The column is split on '|'. Segments 1 to 4 belong to breakdowns 1 to 4, and segment
            // 0 is not read here, so at least _CHI_TIET + 1 segments are needed.
            string[] str = CommandInfo[key2].ToString().Split('|');
            if (_CHI_TIET == 1)
            {
                string_browse_F5_nt = str[1];
            }
            if (_CHI_TIET == 2)
            {
                string_browse_F5_nt = str[2];
            }
            if (_CHI_TIET == 3)
            {
                string_browse_F5_nt = str[3];
            }
            if (_CHI_TIET == 4)
            {
                string_browse_F5_nt = str[4];
            }
        }

        /// <summary>
        /// Returns a browse definition from the command row's '|'-separated browse column. isDetail
        /// 0 gives the main-grid layout and sets NH_BC, and any other value gives the drill-down
        /// layout.
        /// </summary>
        public static string GetTableShow(int KindReport, int isDetail)
        {
            string value = string.Empty;
            string OPT = SysObj.GetOption("M_LAN").ToString().ToUpper();
            // When the language is not "V", the column is Ebrowse1 whatever KindReport is.
            string strDSFieldName = "V".Equals(OPT) ? (KindReport == 0 ? "Vbrowse1" : "Vbrowse2") : (KindReport == 0 ? "Ebrowse1" : "Ebrowse1");
            string[] str = CommandInfo[strDSFieldName].ToString().Split('|');
            if (isDetail == 0)
            {
                switch (_CHI_TIET)
                {
                    case 1:
                        value = str[0];
                        NH_BC = "KH";
                        break;
                    case 2:
                        value = str[1];
                        NH_BC = "DA";
                        break;
                    case 3:
                        value = str[2];
                        NH_BC = "BP";
                        break;
                    case 4:
                        value = str[3];
                        NH_BC = "NX";
                        break;
                }
                // Segment 5 is appended to every main-grid layout, so the column needs at least
                // six segments. For breakdown 3 the result is str[2] + ";" + str[5], with NH_BC
                // "BP".
                value = value + ";" + str[5];
            }
            else
            {
                // Both branches take segment 4, and breakdowns 1 to 3 also rename "tk_2" to "tk"
                // inside it.
                if (_CHI_TIET == 4)
                {
                    value = str[4];
                }
                else
                {
                    value = str[4];
                    value = value.Replace("tk_2", "tk");
                }
            }
            return value;
        }

        public static string Tk_ck, Tk_gv, Tk_tl, Tk_gg;
        public static DataTable tbfilter = new DataTable();
        /// <summary>
        /// Filter rows that CTRL_L puts back into the search grid when their column_id is missing.
        /// </summary>
        public static List<DataRow> tk_adv1 = new List<DataRow>();
        /// <summary>
        /// Main-grid layout as "column:settings" items joined by ';'. GetTableShow fills it, a
        /// stored template may replace it, and the reload path builds the grid from it.
        /// </summary>
        static string arrStrBrowse1;
    }
}
