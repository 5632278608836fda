/*
 * Runs a parameterised ledger-style report: Run looks up the command record for the menu id,
 * builds the tbInfo header table and shows the FrmLoc search dialog modally. QueryData is the
 * query entry point. On first load it records the group and calls CallGridVouchers, which runs the
 * main stored procedure and opens a FormBrowse grid modally. Later calls re-run the same procedure
 * and rebuild the open grid in place. All state sits in static fields, so key handlers can reuse
 * it: F5 drills into detail rows, F7 previews a report, Ctrl+R refreshes and Ctrl+L reopens the
 * search form. Every handler depends on a first query having set cmd, CommandInfo and the date
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;

using System.Data.SqlClient;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using System.Windows.Input;
using LorlaNor;
using Infragistics.Windows.Editors;

namespace COdynamicTH1
{
    class StartUp : StartupBase
    {
        static FrmLoc _frmSearch;
        static FormBrowse oBrowse;
        static FormBrowse _formDetail;

        /// <summary>
        /// Report data source: table 0 is a copy of tbInfo and table 1 is the current query result;
        /// F7 hands it to the report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        static string Tk = string.Empty;
        static string Tk_KoGT = string.Empty;
        static string StartDate = string.Empty;
        static string EndDate = string.Empty;
        /// <summary>
        /// Command record for the menu id; its store_proc, Vbrowse/Ebrowse and rep_file columns are
        /// split on '|' and used throughout.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Group list from the first load only; Ctrl+R reuses it, so the grouping never changes
        /// after the grid opens.
        /// </summary>
        static string _inGroup = string.Empty;
        public static string M_ma_nt0, ten_tk2 = string.Empty;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// 1 or 2, chosen from the KindReport flag (true gives 1); it picks the Vbrowse1/Ebrowse1
        /// or Vbrowse2/Ebrowse2 layout and is passed to the report manager.
        /// </summary>
        static int KindStyleReport = -1;
        static int NoCo = 1;
        public static string Condition = string.Empty;
        /// <summary>
        /// Single-row header table whose columns are added once in Run; QueryData replaces its only
        /// row before each query.
        /// </summary>
        public static DataTable tbInfo = new DataTable("tbInfo");
        static object tinhgt;
        static SqlCommand cmd;

        public override void Run()
        {
          Namespace = "COPHITH1";
            try
            {
                // A null result means no command is configured for the menu id; the app then stops
                // unless it is hosted in a process named ZalnoVel.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3590, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Columns are added here exactly once; QueryData's Rows.Add relies on this column
                // order for its eight positional values.
                tbInfo.Columns.Add("StartDateTime");
                tbInfo.Columns.Add("EndDateTime");
                tbInfo.Columns.Add("tk");
                tbInfo.Columns.Add("ten_tk");
                tbInfo.Columns.Add("ten_tk2");
                tbInfo.Columns.Add("NOCO");
                tbInfo.Columns.Add("LabelPS");
                tbInfo.Columns.Add("LabelPSNT");
                tbInfo.Columns.Add("LabelPS_E");
                tbInfo.Columns.Add("LabelPSNT_E");

                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                _frmSearch.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Blocks until the search form closes; the grid opened through QueryData runs
                // inside this modal loop, and the process then exits outright.
                _frmSearch.ShowDialog();

                System.Environment.Exit(0);
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// First-load query: stores the parameters in static fields for later handlers, runs the
        /// main procedure and shows the result grid modally. Requires tbInfo to already hold a row,
        /// as QueryData ensures.
        /// </summary>
        public static void CallGridVouchers(string tk, object tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_dvcs, object StartDate, object EndDate, string group, string Kieu_Bc, string AdvFilter, bool KindReport)
        {
            try
            {
                StartUp.tinhgt = tinhgt;
                Tk = tk;
                Tk_KoGT = tkKoGT;
                KindStyleReport = KindReport == true ? 1 : 2;
                NoCo = noCo;

                // Base filter kept for F5. Quotes in the unit code are doubled by EscapeSql. For
                // example, AdvFilter " 1=1 " with unit code "A" gives " 1=1  and ma_dvcs like
                // 'A%'".
                Condition = AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";

                // Dates go to the procedure as yyyyMMdd text, so 5 March gives a value like
                // "…0305". The stored strings are reused unchanged by F5.
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd = new SqlCommand();
                // The main procedure is the part of store_proc before the first '|'; the eleven
                // parameters are bound below in this order.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Tk,@Tinh_gt,@TkKoGT,@Condition,@NoCo,@inGroup,@ma,@ten,@ten2";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@Tinh_gt", SqlDbType.Int).Value = tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                // The procedure receives the filter prefixed with " AND 1=1 AND ", unlike the
                // static Condition, which F5 extends with its own AND clauses.
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                cmd.Parameters.Add("@inGroup", SqlDbType.VarChar).Value = group;
                string ma = "", ten = "", ten2 = "";

                // Kieu_Bc picks three column names passed to the procedure as @ma, @ten and @ten2;
                // any value other than "0" to "4" leaves all three empty.
                switch (Kieu_Bc)
                {
                    case "0":
                        ma = "ma_td"; ten = "ten_td"; ten2 = "ten_td2";
                        break;
                    case "1":
                        ma = "ma_td2"; ten = "ten_td_2"; ten2 = "ten_td_22";
                        break;
                    case "2":
                        ma = "ma_td3"; ten = "ten_td_3"; ten2 = "ten_td_32";
                        break;
                    case "3":
                        ma = "ma_bpht"; ten = "ten_bpht"; ten2 = "ten_bpht2";
                        break;
                    case "4":
                        ma = "ma_bp"; ten = "ten_bp"; ten2 = "ten_bp2";
                        break;
                }

                cmd.Parameters.Add("@ma", SqlDbType.VarChar).Value = ma;
                cmd.Parameters.Add("@ten", SqlDbType.VarChar).Value = ten;
                cmd.Parameters.Add("@ten2", SqlDbType.VarChar).Value = ten2;

                DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                DataTable dtData = ds.Tables[0];
                // The result table must leave its source DataSet before it can be added to
                // DataSourceReport, because a DataTable belongs to only one DataSet.
                ds.Tables.Remove(dtData);

                // NoCo 1 gives the debit labels and any other value the credit labels; here
                // LabelPS_E is set, while the refresh path in QueryData sets LabelPSNT instead.
                if (NoCo == 1)
                { 
                    tbInfo.Rows[0]["LabelPS"] = "PHÁT SINH NỢ";
                    tbInfo.Rows[0]["LabelPS_E"] = "DEBIT AMOUNT";
                }
                else
                {
                    tbInfo.Rows[0]["LabelPS"] = "PHÁT SINH CÓ";
                    tbInfo.Rows[0]["LabelPS_E"] = "CREDIT AMOUNT";
                }

                // The copy freezes the header row for the report, so later changes to tbInfo do
                // not alter table 0.
                DataSourceReport.Tables.Add(tbInfo.Copy());
                DataSourceReport.Tables.Add(dtData);
                oBrowse = new FormBrowse(StartupBase.SysObj, dtData.DefaultView, GetTableShow(KindStyleReport, Kieu_Bc, group));
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // Ctrl+L is wired through the Ctrl+R delegate type but calls its own handler.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                oBrowse.frmBrw.LanguageID = "COPHITH1_1";

                // Blocks until the grid closes; the app is then shut down (except under ZalnoVel)
                // and the search form closed.
                oBrowse.ShowDialog();

                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                _frmSearch.Close();

            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Re-shows the search form over the grid. Its Closing is cancelled and turned into Hide,
        /// so the same instance and its values survive for Ctrl+R. Each press attaches one more
        /// such handler.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += (ss, ee) =>
                {
                    ee.Cancel = true;
                    _frmSearch.Visibility = Visibility.Hidden;
                };
        }

        /// <summary>
        /// Rewrites the tbInfo header row, then takes one of two paths. On first load it delegates
        /// to CallGridVouchers. Otherwise it repeats the same query and rebinds the already open
        /// grid.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string tk, object tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_dvcs, object StartDate, object EndDate, string group, string Kieu_Bc, string AdvFilter, bool KindReport)
        {
            try
            {
                StartUp.tinhgt = tinhgt;

                tbInfo.Rows.Clear();
                // Eight values fill StartDateTime through LabelPSNT in column order; LabelPS_E and
                // LabelPSNT_E stay empty. ten_tk2 comes from the static field, not a parameter.
                tbInfo.Rows.Add(String.Format("{0:dd-MM-yyyy}", (DateTime)StartDate), String.Format("{0:dd-MM-yyyy}", (DateTime)EndDate), tk, ten_tk, ten_tk2, noCo, "", "");

                if (isFirstLoad == true)
                {
                    _inGroup = group;
                    CallGridVouchers(tk, tinhgt, tkKoGT, noCo, ten_tk, ma_dvcs, StartDate, EndDate, group, Kieu_Bc, AdvFilter, KindReport);
                }
                else
                {
                    string ma = "", ten = "", ten2 = "";
                    switch (Kieu_Bc)
                    {
                        case "0":
                            ma = "ma_td"; ten = "ten_td"; ten2 = "ten_td2";
                            break;
                        case "1":
                            ma = "ma_td2"; ten = "ten_td_2"; ten2 = "ten_td_22";
                            break;
                        case "2":
                            ma = "ma_td3"; ten = "ten_td_3"; ten2 = "ten_td_32";
                            break;
                        case "3":
                            ma = "ma_bpht"; ten = "ten_bpht"; ten2 = "ten_bpht2";
                            break;
                        case "4":
                            ma = "ma_bp"; ten = "ten_bp"; ten2 = "ten_bp2";
                            break;
                    }
                    Tk = tk;
                    Tk_KoGT = tkKoGT;
                    KindStyleReport = KindReport == true ? 1 : 2;
                    NoCo = noCo;
                    Condition = AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'";
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Tk,@Tinh_gt,@TkKoGT,@Condition,@NoCo,@inGroup,@ma,@ten,@ten2";
                    StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                    cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                    cmd.Parameters.Add("@Tinh_gt", SqlDbType.Int).Value = tinhgt;
                    cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                    cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter + " and ma_dvcs like '" + EscapeSql(ma_dvcs) + "%'"; ;
                    cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                    cmd.Parameters.Add("@inGroup", SqlDbType.VarChar).Value = group;
                    cmd.Parameters.Add("@ma", SqlDbType.VarChar).Value = ma;
                    cmd.Parameters.Add("@ten", SqlDbType.VarChar).Value = ten;
                    cmd.Parameters.Add("@ten2", SqlDbType.VarChar).Value = ten2;

                    DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                    DataTable dtData = ds.Tables[0];
                    ds.Tables.Remove(dtData);

                    if (NoCo == 1)
                    {
                        tbInfo.Rows[0]["LabelPS"] = StartupBase.M_LAN.Equals("V") ?  "PHÁT SINH NỢ" : "DEBT INCURRED";
                        tbInfo.Rows[0]["LabelPSNT"] = StartupBase.M_LAN.Equals("V") ? "PHÁT SINH NỢ NT" : "FOREIGN CURRENCY DEBT INCURRED";
                    }
                    else
                    {
                        tbInfo.Rows[0]["LabelPS"] = StartupBase.M_LAN.Equals("V") ? "PHÁT SINH CÓ" : "ARISING";
                        tbInfo.Rows[0]["LabelPSNT"] = StartupBase.M_LAN.Equals("V") ? "PHÁT SINH CÓ NT" : "FOREIGN CURRENCY ARISING";
                    }

                    // A fresh DataSet replaces the previous one, so repeated refreshes never stack
                    // extra tables.
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(tbInfo.Copy());
                    DataSourceReport.Tables.Add(dtData);


                    KindStyleReport = KindReport == true ? 1 : 2;

                    // The layout is rebuilt because the visible columns depend on Kieu_Bc, group
                    // and KindStyleReport. Clearing first leaves exactly one layout, which is
                    // index 0 as used by F5 and the summary code.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout ovFieldLayout = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindStyleReport, Kieu_Bc, group), dtData);
                    oBrowse.DataGrid.FieldLayouts.Add(ovFieldLayout);
                    LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindStyleReport, Kieu_Bc, group));

                    oBrowse.DataGrid.DataSource = dtData.DefaultView;
                    // Old summaries are removed before UpdateSumaryFields regenerates them for the
                    // new layout.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Refresh with the search form's current values. Account, TkKoGT, NoCo and group keep the
        /// values saved by earlier queries.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool _chiGt = true;
            int _width;
            // A non-numeric report style falls back to 1, which gives KindReport false and so
            // KindStyleReport 2. A value of "2" gives true, which becomes KindStyleReport 1.
            if (!int.TryParse(_frmSearch.cbMauBaoCao2.Value.ToString(), out _width)) _width = 1;
            _chiGt = _width != 1;
            string AdvFilter = _frmSearch.GetAdvFilter();
            // A null advanced filter becomes " 1=1 ", so the " and ma_dvcs like …" suffix still
            // forms a valid condition.
            if (AdvFilter == null)
                AdvFilter = " 1=1 ";
            StartUp.QueryData(false,
                                Tk,
                                _frmSearch.cbTinhGT.Value,
                                Tk_KoGT,
                                NoCo,
                                _frmSearch.lblNameAccount.Text,
                                _frmSearch.txtMaDVCS.Text,
                                _frmSearch.TxtStartDateTime.Value,
                                _frmSearch.TxtEndDateTime.Value,
                                _inGroup,
                                _frmSearch.txtKieuBc.Value.ToString(),
                                AdvFilter,
                                _chiGt);
        }

        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Plain F5 with no modifier keys runs the same drill-down as the grid's F5 event.
            if (Keyboard.IsKeyDown(Key.F5) && (Keyboard.Modifiers == ModifierKeys.None))
            {
                oBrowse_F5(null, null);
            }
        }

        /// <summary>
        /// Drill-down for the active row: narrows the saved Condition to that row, runs the second
        /// stored procedure and shows the result in a modal detail grid.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {

                // Only data records qualify; group-by and summary rows are ignored.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;

                string tenMaTk = oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Trim() + " - " + (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["ten"].ToString().Trim();
                string tenMaTk2 = oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Trim() + " - " + (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["ten2"].ToString().Trim();
                string Cond = Condition;
                // Restricts the base filter with dbo.InList over tk and the saved account list,
                // split on ','.
                Cond = Cond + " AND dbo.InList(tk, '" + EscapeSql(Tk) + "', ',') = 1";
                // Columns kept by GetTableShow's grouping become equality filters, and tk becomes
                // a prefix LIKE. So the detail matches the row's unit, ma_bpht or account only
                // when those columns are shown.
                for (int i = 0; i < oBrowse.DataGrid.FieldLayouts[0].Fields.Count; i++)
                {
                    if (oBrowse.DataGrid.FieldLayouts[0].Fields[i].Name == "ma_dvcs")
                        Cond = Cond + " AND ma_dvcs = '" + EscapeSql(oBrowse.ActiveRecord.Cells["ma_dvcs"].Value.ToString().Trim()) + "'";
                    if (oBrowse.DataGrid.FieldLayouts[0].Fields[i].Name == "ma_bpht")
                        Cond = Cond + " AND ma_bpht = '" + EscapeSql(oBrowse.ActiveRecord.Cells["ma_bpht"].Value.ToString().Trim()) + "'";
                    if (oBrowse.DataGrid.FieldLayouts[0].Fields[i].Name == "tk")
                        Cond = Cond + " AND tk LIKE '" + EscapeSql(oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim()) + "%'";
                }

                SqlCommand cmd1 = new SqlCommand();
                // The detail procedure is the second '|' segment of store_proc. A store_proc
                // without '|' throws here, and the catch logs the error.
                cmd1.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate,@EndDate,@MaLoc,@Tinh_gt,@TkKoGT,@Condition,@NoCo,@ma,@ten,@ten2";
                // StartDate and EndDate are the yyyyMMdd strings stored by the last query, not the
                // form's current dates.
                cmd1.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd1.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd1.Parameters.Add("@MaLoc", SqlDbType.VarChar).Value = oBrowse.ActiveRecord.Cells["ma"].Value.ToString().Trim();
                cmd1.Parameters.Add("@Tinh_gt", SqlDbType.Int).Value = tinhgt;
                cmd1.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = Tk_KoGT;
                cmd1.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Cond;
                cmd1.Parameters.Add("@NoCo", SqlDbType.Char).Value = NoCo;
                cmd1.Parameters.Add("@ma", SqlDbType.VarChar).Value = cmd.Parameters["@ma"].Value;
                cmd1.Parameters.Add("@ten", SqlDbType.VarChar).Value = cmd.Parameters["@ten"].Value;
                cmd1.Parameters.Add("@ten2", SqlDbType.VarChar).Value = cmd.Parameters["@ten2"].Value;

                DataSet ds = JalroTra.Sql.ExcuteReader(cmd1);
                DataTable dtData = ds.Tables[0];
                ds.Tables.Remove(dtData);

                // The detail layout comes from the second '|' segment of the same browse column
                // chosen by KindStyleReport.
                _formDetail = new FormBrowse(StartupBase.SysObj, dtData.DefaultView, GetTable4DetailShow(KindStyleReport, NoCo));
                _formDetail.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);

                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau("Chi tiet phat sinh cua " + tenMaTk.ToString().Trim()) : "Details of " + tenMaTk2.ToString().Trim() + " .";
                _formDetail.frmBrw.LanguageID = "COPHITH1_2";
                _formDetail.ShowDialog();
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Esc closes only the browse window that raised it, returning to the main grid.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file is taken from rep_file, with KindStyleReport passed as the report
            // kind.
            SmReport.ReportManager _mnurpt = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // DataSourceReport is passed by reference together with index 1, the position of the
            // query table after the tbInfo copy.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, 1);
            _mnurpt.Preview(DataSourceReport);
        }

        /// <summary>
        /// Builds the grid column spec. It takes the first '|' segment of the language and kind
        /// browse definition, points the "ma" column at the lookup for Kieu_Bc, and drops
        /// ';'-separated entries that the grouping or Kieu_Bc excludes. An M_LAN other than "V", or
        /// a KindReport other than 1 or 2, yields no spec.
        /// </summary>
        public static string GetTableShow(int KindReport, string ma, string group)
        {
            string str = string.Empty;
            switch (StartupBase.M_LAN)
            {
                case "V": //Vietnamese
                    {
                        switch (KindReport)
                        {
                            case 1:
                                str = CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                                break;
                            case 2:
                                str = CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                                break;
                        }
                        break;
                    }
                default:
                    {
                        switch (KindReport)
                        {
                            case 1:
                                str = CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                                break;
                            case 2:
                                str = CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                                break;
                        }
                        break;
                    }
            }

            // Only the exact text "ma:100:h" is rewritten; "0" maps to dmtd, and "3", "4" and any
            // unmatched value map to dmbpht or dmbp as listed.
            switch (ma)
            {
                case "0":
                    str = str.Replace("ma:100:h", "ma:dm=dmtd:100:h");
                    break;
                case "1":
                    str = str.Replace("ma:100:h", "ma:dm=dmtd2:100:h");
                    break;
                case "2":
                    str = str.Replace("ma:100:h", "ma:dm=dmtd3:100:h");
                    break;
                case "3":
                    str = str.Replace("ma:100:h", "ma:dm=dmbpht:100:h");
                    break;
                case "4":
                    str = str.Replace("ma:100:h", "ma:dm=dmbp:100:h");
                    break;
                default:
                    str = str.Replace("ma:100:h", "ma:dm=dmbpht:100:h");
                    break;
            }

            string[] format = str.Split(';');
            string[] groups = group.Split(',');
            for (int i = 0; i < format.Length; i++)
            {
                var fiel = format[i].Split(':');

                // Grouping columns, including any entry whose name starts with "tk", survive only
                // if the group string contains their name, the part before the first ':'. This is
                // a substring test on the whole group text.
                if ((format[i].StartsWith("ma_dvcs") ||
                        format[i].StartsWith("ten_bpht") ||
                        format[i].StartsWith("ten_bpht2") ||
                        format[i].StartsWith("tk") ||
                        format[i].StartsWith("ma_bpht")) &&
                    !group.Contains(fiel[0])
                    )
                {
                    format[i] = "aaa";
                }

                // Kieu_Bc "0" keeps nh_td1..3, "1" keeps nh_td_21..23 and "2" keeps nh_td_31..33.
                // Any other value drops all nine.
                switch (ma)
                {
                    case "0":
                        if (format[i].StartsWith("nh_td_21") || format[i].StartsWith("nh_td_22") || format[i].StartsWith("nh_td_23") || format[i].StartsWith("nh_td_31") || format[i].StartsWith("nh_td_32") || format[i].StartsWith("nh_td_33"))
                        {
                            format[i] = "aaa";
                        }
                        break;
                    case "1":
                        if (format[i].StartsWith("nh_td1") || format[i].StartsWith("nh_td2") || format[i].StartsWith("nh_td3") || format[i].StartsWith("nh_td_31") || format[i].StartsWith("nh_td_32") || format[i].StartsWith("nh_td_33"))
                        {
                            format[i] = "aaa";
                        }
                        break;
                    case "2":
                        if (format[i].StartsWith("nh_td_21") || format[i].StartsWith("nh_td_22") || format[i].StartsWith("nh_td_23") || format[i].StartsWith("nh_td1") || format[i].StartsWith("nh_td2") || format[i].StartsWith("nh_td3"))
                        {
                            format[i] = "aaa";
                        }
                        break;
                    default:
                        if (format[i].StartsWith("nh_td_21") || format[i].StartsWith("nh_td_22") || format[i].StartsWith("nh_td_23") || format[i].StartsWith("nh_td1") || format[i].StartsWith("nh_td2") || format[i].StartsWith("nh_td3") || format[i].StartsWith("nh_td_31") || format[i].StartsWith("nh_td_32") || format[i].StartsWith("nh_td_33"))
                        {
                            format[i] = "aaa";
                        }
                        break;
                }
            }

            // Dropped entries become "aaa" and are removed by joining and deleting ";aaa". For
            // example, "ma:100:h;tk:80;ten:200" with group "ma_dvcs" and Kieu_Bc "0" becomes
            // "ma:dm=dmtd:100:h;ten:200".
            string result = string.Join(";", format).Replace(";aaa", "");
            // A leading "aaa" has no ';' before it, so "aaa;" is cut off. When every entry was
            // dropped only "aaa" remains, and an empty spec is returned.
            if (format.Length > 0 && format[0] == "aaa")
                result = result.Length > 3 ? result.Substring(4) : "";
            return result;
        }

        /// <summary>
        /// Detail grid spec: the second '|' segment of the browse definition. M_LAN is compared
        /// upper-cased, so "v" also selects Vietnamese. A KindReport other than 1 or 2 returns an
        /// empty string.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport, int NoCo)
        {
            string str = string.Empty;
            switch (StartupBase.M_LAN.ToUpper())
            {
                case "V": //Vietnamese
                    {
                        switch (KindReport)
                        {
                            case 1:
                                str = CommandInfo["Vbrowse1"].ToString().Split('|')[1];
                                break;
                            case 2:
                                str = CommandInfo["Vbrowse2"].ToString().Split('|')[1];
                                break;
                        }
                        break;
                    }
                default:
                    {
                        switch (KindReport)
                        {
                            case 1:
                                str = CommandInfo["Ebrowse1"].ToString().Split('|')[1];
                                break;
                            case 2:
                                str = CommandInfo["Ebrowse2"].ToString().Split('|')[1];
                                break;
                        }
                        break;
                    }
            }

            return str;
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside a '…' SQL literal, for example a'b becomes
        /// a''b; null is returned unchanged.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

    }
}
