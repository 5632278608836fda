/*
 * Runs a sales summary report. Run loads the command row for the menu and shows the filter dialog.
 * CallReport executes the stored procedure named in that row for a date range and the Advance
 * filter. It binds the second result table to a shared dynamic browse. Keyboard handlers on that
 * browse refresh, reload templates, open a per-item detail grid, group rows or print. All of them
 * share the static CommandInfo, cmd, dsSOTH1_2dvt and tbInfo. Run must set CommandInfo, and the
 * first-load call of CallReport must create cmd's parameters, before any handler can work.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DalnoLio;
using SmErrorLib;
using SmGroupTreeLib;
using SmGroupTreeLib.Components;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FormBrowseDynamic;
using SmReport4;

namespace SOTH1_2dvt
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Selects the browse layout: 0 uses the browse1 column strings and 1 uses browse2. It is
        /// also passed to ReportManager. Nothing in the shown code changes it from 0.
        /// </summary>
        private static int KindStyleReport = 0;
        /// <summary>
        /// One browse instance serves the whole run, and every handler reads its grid and active
        /// record.
        /// </summary>
        private static LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic oBrowse = new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic();
        private static SqlCommand cmd = new SqlCommand();
        public static string Title = "";
        public static string TableList = "v_SOTH1_2dvt";
        public static DataRow CommandInfo;
        public static DataTable tbInfo = null;
        /// <summary>
        /// After a query, Tables[0] is renamed TableTongDorsarel and Tables[1] TableCT, the detail
        /// rows shown in the grid. Print appends a TableInfo copy to it.
        /// </summary>
        public static DataSet dsSOTH1_2dvt = new DataSet();
        public static FrmFilter _Form;
        public static string Advance = "";
        private static string strstore;

        //các trường cần sum
        private static string SumFields =
                @"so_luong;tien;tien_nt;tien2;tien_nt2;thue;thue_nt;ck;ck_nt;pt;pt_nt;pt_not_ck;pt_not_ck_nt;lai;lai_nt;tien_sau_ck;tien_sau_ck_nt;sl_hbtl;sl_hbtl_nt;tien_ck_tl;tien_ck_tl_nt;tien_thue_tl;tien_thue_tl_nt;tien_von_tl;tien_von_tl_nt;tien_giam_gia;tien_giam_gia_nt;tien_thue_giam_gia;sl_thuan;tien_von_thuan;dt_thuan;dk_thuan_nt;tien_thue_thuan;tien_thue_thuan_nt;tien_hbtl;tien_hbtl_nt;";

        /// <summary>
        /// Set by start_stringbr to the second '|' part of the browse2 string. Detail uses it as
        /// the column layout when the browse is not in VND mode.
        /// </summary>
        public static string string_browse_F5_nt = "";

        /// <summary>
        /// If Menu_Id has no command row, Run returns without showing anything. The title comes
        /// from bar or bar2 depending on IsVie. ShowDialog blocks, so the process exits only after
        /// the filter dialog closes.
        /// </summary>
        public override void Run()
        {
            Namespace = "SOTH1_2dvt";
            CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
            if (CommandInfo == null) return;
            Title = SysFunc.Cat_Dau(CommandInfo[IsVie ? "bar" : "bar2"].ToString());
            _Form = new FrmFilter();
            _Form.Title = Title;
            _Form.ShowDialog();
            Environment.Exit(0);
        }

        /// <summary>
        /// Builds a one-row table for the report header. The values are set as column defaults, so
        /// the empty NewRow picks up M_MA_NT0 and both dates without explicit assignments.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            var tbInfo = new DataTable();
            tbInfo.TableName = "TableInfo";

            DataColumn colM_MA_NT0 = new DataColumn("M_MA_NT0", typeof(string));
            colM_MA_NT0.DefaultValue = M_MA_NT0;
            tbInfo.Columns.Add(colM_MA_NT0);

            DataColumn colNgay_ct1 = new DataColumn("ngay_ct1", typeof(DateTime));
            colNgay_ct1.DefaultValue = tu_ngay;
            tbInfo.Columns.Add(colNgay_ct1);

            DataColumn colNgay_ct2 = new DataColumn("ngay_ct2", typeof(DateTime));
            colNgay_ct2.DefaultValue = den_ngay;
            tbInfo.Columns.Add(colNgay_ct2);

            DataRow newRow = tbInfo.NewRow();
            tbInfo.Rows.Add(newRow);
            return tbInfo;
        }

        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay)
        {
            // Taken from the command row on every call, so a refresh uses the same procedure as
            // the first load.
            strstore = CommandInfo["store_proc"].ToString();
            // An empty value becomes "" and anything else must be a boxed DateTime, which is sent
            // as an eight-digit yyyyMMdd string.
            var ngay_ct1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            var ngay_ct2 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

            try
            {
                if (isFirstLoad)
                {
                    oBrowse.InitComponents("SOTH1_2dvt.exe", "v_SOTH1_2dvt");
                    // In T-SQL, EXEC with a variable runs the procedure whose name the variable
                    // holds, so @store carries the procedure name as a value.
                    cmd.CommandText = @"EXEC @store @ngay_ct1, @ngay_ct2, @giam_tru, @advance, @Select, @Join";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ngay_ct1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ngay_ct2;
                    cmd.Parameters.Add("@giam_tru", SqlDbType.TinyInt).Value = 1;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = Advance;
                    // @Select and @Join come from the browse's current field string and join
                    // clause, so the procedure returns the columns the active template displays.
                    cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = SysFunc.GetFieldFromStrBrowse(oBrowse.BrowseFields);
                    cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = oBrowse.JoinClause;                 
                    dsSOTH1_2dvt = Sql.ExcuteReader(cmd);

                    // The procedure is expected to return totals first and detail rows second.
                    // Only Tables[1] is bound to the grid.
                    if (dsSOTH1_2dvt != null && dsSOTH1_2dvt.Tables.Count > 0)
                    {
                        dsSOTH1_2dvt.Tables[0].TableName = "TableTongDorsarel";
                        dsSOTH1_2dvt.Tables[1].TableName = "TableCT";

                        SysFunc.AddColumnForGroup(dsSOTH1_2dvt.Tables[1]);

                        oBrowse.ObrowseView = (DataView)dsSOTH1_2dvt.Tables["TableCT"].DefaultView;
                        // These subscriptions are made only in the first-load branch, so refreshes
                        // keep a single set of handlers.
                        oBrowse.F7 += oBrowse_F7;
                        oBrowse.F5 += oBrowse_F5;
                        oBrowse.F9 += oBrowse_F9;
                        oBrowse.F11 += oBrowse_F11;
                        oBrowse.CTRL_R += oBrowse_CTRL_R;
                        oBrowse.CTRL_L += oBrowse_CTRL_L;
                        oBrowse.LoadTemplate += oBrowse_LoadTemplate;

                        // Posted at Background priority so it runs after pending higher-priority
                        // dispatcher work. The Detail button is enabled only when detail rows
                        // exist.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                                              new Action(() =>
                                                              {
                                                                  var btnDetail = oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button;
                                                                  btnDetail.IsEnabled = dsSOTH1_2dvt.Tables[1].Rows.Count > 0;
                                                              }));

                        oBrowse.InitFormBrowse();
                        // Rows whose ftag column equals "1" are styled with black and the true
                        // flag.
                        oBrowse.SetRowColorByTag("ftag", "1", System.Windows.Media.Color.FromRgb(0, 0, 0), true);
                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    // The refresh path needs the earlier result and parameters and returns early
                    // when there is no earlier result. It reuses the parameters created at first
                    // load and only overwrites their values.
                    if (dsSOTH1_2dvt == null) return;
                    cmd.CommandText = @"EXEC @store @ngay_ct1, @ngay_ct2, @giam_tru, @advance, @Select, @Join";
                    cmd.Parameters["@store"].Value = strstore;
                    cmd.Parameters["@ngay_ct1"].Value = ngay_ct1;
                    cmd.Parameters["@ngay_ct2"].Value = ngay_ct2;
                    cmd.Parameters["@giam_tru"].Value = 1;
                    cmd.Parameters["@advance"].Value = Advance;
                    cmd.Parameters["@Select"].Value = SysFunc.GetFieldFromStrBrowse(oBrowse.BrowseFields);
                    cmd.Parameters["@Join"].Value = oBrowse.JoinClause;                
                    dsSOTH1_2dvt = new DataSet();
                    dsSOTH1_2dvt = Sql.ExcuteReader(cmd);
                    dsSOTH1_2dvt.Tables[0].TableName = "TableTongDorsarel";
                    dsSOTH1_2dvt.Tables[1].TableName = "TableCT";

                    SysFunc.AddColumnForGroup(dsSOTH1_2dvt.Tables[1]);

                    if (dsSOTH1_2dvt != null && dsSOTH1_2dvt.Tables.Count > 0)
                    {
                        // The new detail view is assigned straight to the grid's DataSource, and
                        // SetActiveRecord then runs on the rebound data.
                        oBrowse.frmBrw.oBrowse.DataSource = (DataView)dsSOTH1_2dvt.Tables["TableCT"].DefaultView;
                        oBrowse.SetActiveRecord();

                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                                              new Action(() =>
                                                              {
                                                                  var btnDetail = oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button;
                                                                  btnDetail.IsEnabled = dsSOTH1_2dvt.Tables[1].Rows.Count > 0;
                                                              }));
                    }
                }

                // Rebuilt on every call, so Print always sees the dates of the latest query.
                tbInfo = CreateTableInfo(tu_ngay, den_ngay);

                // On first load, ShowDialog blocks until the browse closes and the filter form is
                // then closed. Refresh calls from Ctrl+R or Ctrl+L return right after rebinding.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "SOTH1_2dvtBrw";
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Replaces _Form with a new filter dialog that is marked as not the first load. Later
        /// Ctrl+R refreshes read their dates from this new form.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form = new FrmFilter();
            _Form.Title = Title;
            _Form.isFirstLoad = false;
            _Form.ShowDialog();
        }

        /// <summary>
        /// Switching templates stores the new select and join on cmd, and reruns the procedure only
        /// when the template needs a column the current table lacks. For example, a table with
        /// ma_vt and ten_vt and a template asking for ma_vt and dvt triggers a rerun, because dvt
        /// is missing.
        /// </summary>
        private static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            var tbview = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            DataTable dt = null;

            string[] ColumnList = BrowseHelper.GetFieldList(vbrowse); 
            var csList = string.Join(",", ColumnList);

            cmd.Parameters["@Select"].Value = SysFunc.GetFieldFromStrBrowse(vbrowse);
            cmd.Parameters["@Join"].Value = join;

            if (tbview != null && ColumnList.Any(a => !tbview.Table.Columns.Contains(a)))
            {
                dsSOTH1_2dvt = Sql.ExcuteReader(cmd);
                dsSOTH1_2dvt.Tables[0].TableName = "TableTongDorsarel";
                dsSOTH1_2dvt.Tables[1].TableName = "TableCT";

                dt = dsSOTH1_2dvt.Tables["TableCT"];
            }           
            else
            {
                // Clearing the binding first makes the following assignment of the same table's
                // view a fresh binding. This path does not query the database.
                oBrowse.frmBrw.oBrowse.DataSource = null;
                dt = tbview.Table;
                // have all columns in new template => no need to excute store
            }

            // Applied on both paths, because a rerun produces a new detail table that has not yet
            // been prepared.
            SysFunc.AddColumnForGroup(dt);
            oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
            oBrowse.SetActiveRecord();

            oBrowse.SetRowColorByTag("ftag", "1", System.Windows.Media.Color.FromRgb(0, 0, 0), true);
        }

        /// <summary>
        /// Refreshes with the dates currently on the filter form and then moves the selection to
        /// the first record, if there is one.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value);
            if (oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
        }


        #region Detail
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            Detail();
        }

        private static void Detail()
        {
            var tableShow = GetTableShow(KindStyleReport, true);
            var advance = Advance;
            // Returns without querying when no row is selected.
            if (oBrowse.ActiveRecord == null) return;

            var ma_vt = string.Format("{0}", oBrowse.ActiveRecord.Cells["ma_vt"].Value).Trim();
            var dvt = string.Format("{0}", oBrowse.ActiveRecord.Cells["dvt"].Value).Trim();

            // Single quotes are doubled so a code such as O'K becomes 'O''K' inside the filter
            // text. The unit is compared with dvt_hai as an N-prefixed literal.
            if (ma_vt != "") advance = advance + " AND ma_vt = '" + ma_vt.Replace("'", "''") + "'";
            if (dvt != "") advance = advance + " AND dvt_hai = N'" + dvt.Replace("'", "''") + "'";

            try
            {
                SqlCommand command = new SqlCommand();
                command.CommandText = @"EXEC @store @ngay_ct1, @ngay_ct2, @giam_tru, @advance";
                command.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore + "Detail";
                command.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = cmd.Parameters["@ngay_ct1"].Value;
                command.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = cmd.Parameters["@ngay_ct2"].Value;
                command.Parameters.Add("@giam_tru", SqlDbType.TinyInt).Value = cmd.Parameters["@giam_tru"].Value;
                command.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;

                var dsSOTH1_2dvt_detail = Sql.ExcuteReader(command);
                if (dsSOTH1_2dvt_detail != null && dsSOTH1_2dvt_detail.Tables.Count > 0)
                {
                    FormBrowse frmBrwDetail = new FormBrowse();
                    // Outside VND mode the grid uses the browse2 detail layout set here. In VND
                    // mode it uses the detail part of the layout chosen by KindStyleReport.
                    start_stringbr(KindStyleReport);
                    if (!oBrowse.IsMauVND)
                        frmBrwDetail = new FormBrowse(dsSOTH1_2dvt_detail.Tables[1].DefaultView, string_browse_F5_nt);
                    else
                        frmBrwDetail = new FormBrowse(dsSOTH1_2dvt_detail.Tables[1].DefaultView, GetTableShow(KindStyleReport, true));

                    // The title prefix depends on M_LAN being "V", followed by the item code.
                    frmBrwDetail.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi ti\u1EBFt ps c\u1EE7a " : "Detail of ") + ma_vt);
                    frmBrwDetail.frmBrw.LanguageID = "SOTH1_2dvt_2";
                    frmBrwDetail.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion


        #region Report
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// The Contains check stops a second TableInfo from being added to the same DataSet, which
        /// would clash on the table name. A refresh creates a new DataSet, so the current tbInfo is
        /// added again on the next print.
        /// </summary>
        private static void Print()
        {       
            if (!dsSOTH1_2dvt.Tables.Contains("TableInfo"))
                dsSOTH1_2dvt.Tables.Add(tbInfo.Copy());

            var rpt = new ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport);
            rpt.Preview(dsSOTH1_2dvt);
        }
        #endregion


        #region Get Tables
        /// <summary>
        /// The first name picked depends on the language and KindReport, but replacing "1" with "2"
        /// always lands on the browse2 column. For example, KindReport 0 with M_LAN "V" gives
        /// "Vbrowse1", which becomes "Vbrowse2". The part after the first '|' is kept.
        /// </summary>
        public static void start_stringbr(int KindReport)
        {
            string type_brw = "V".Equals(M_LAN) ? (KindReport == 0 ? "Vbrowse1" : "Vbrowse2") : (KindReport == 0 ? "Ebrowse1" : "Ebrowse2");
            string type_t = type_brw; type_t = type_t.Replace("1", "2");
            string[] listBr = CommandInfo[type_t].ToString().Split('|');
            string_browse_F5_nt = listBr[1];
        }

        /// <summary>
        /// A browse string holds the main layout and the detail layout separated by '|'. isDetail
        /// picks index 1, otherwise index 0. Any M_LAN other than "V" uses the Ebrowse columns, and
        /// a mau_bc other than 0 or 1 leaves arrBrw null.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            var str = string.Empty;
            string[] arrBrw = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0: arrBrw = CommandInfo["Vbrowse1"].ToString().Split('|'); break;
                        case 1: arrBrw = CommandInfo["Vbrowse2"].ToString().Split('|'); break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0: arrBrw = CommandInfo["Ebrowse1"].ToString().Split('|'); break;
                        case 1: arrBrw = CommandInfo["Ebrowse2"].ToString().Split('|'); break;
                    }
                    break;
            }
            if (!isDetail) str = arrBrw[0];
            else str = arrBrw[1];

            return str;
        }

        #endregion


        #region Group Event Handlers
        private static void oBrowse_F11(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The grouping settings live in the shared GroupTree.Data and are created on first use. A
        /// cancelled dialog leaves the grid untouched. When Data1 is checked, CreateGroup builds
        /// groups from the chosen fields. Otherwise CreateTree builds a tree from the tree field.
        /// Both key on ma_vt, show ten_vt or ten_vt2, sort by the chosen field, total SumFields and
        /// pass "stt".
        /// </summary>
        private static void oBrowse_F9(object sender, EventArgs e)
        {
            if (GroupTree.Data == null) GroupTree.Data = new GroupItemData();
            GroupItemDialog groupItemDialog = new GroupItemDialog { Data = (GroupItemData)GroupTree.Data };
            if (groupItemDialog.ShowDialog() != true) return;

            var dataInfo = (GroupItemData)GroupTree.Data;

            try
            {
                if (dataInfo.Data1.IsChecked)
                    GroupTree.CreateGroup(dsSOTH1_2dvt.Tables[1].DefaultView, dataInfo.Dmnhvt, "ma_vt",
                        dataInfo.Data1.GroupFields, "ten_vt;ten_vt2", dataInfo.Data1.SortField, SumFields,
                        "stt");
                else
                    GroupTree.CreateTree(dsSOTH1_2dvt.Tables[1].DefaultView, dataInfo.Dmnhvt, "ma_vt",
                        dataInfo.Data2.TreeField, "ten_vt;ten_vt2", dataInfo.Data2.SortField, SumFields,
                        "stt");
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion
    }
}
