/*
 * Runs a dynamic voucher report. Run reads the menu's command row and options, then shows the
 * search form modally. CallGridVouchers executes the command's stored procedure and shows the rows
 * in a dynamic browse grid. All state is static and shared: the first-load call builds the
 * SqlCommand, the browse and the tbDetail table, and later refreshes reuse that command with new
 * parameter values. So Run must set CommandInfo and the search form before CallGridVouchers runs,
 * and a first load must come before any refresh or template load.
 */
using System;
using LorlaNor;
using System.Data;
using SmErrorLib;
using SmReport;
using System.Linq;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Collections.Generic;
using JalroTra;
using LorlaNor.SM.FormBrowseDynamic;

namespace GLBK1_2
{
    internal class StartUp :StartupBase
    {
        /// <summary>
        /// Holds the tables handed to the report preview. tbDetail is replaced on each refresh, and
        /// a template load replaces the whole set.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Created once by Run and reused. The CTRL_L handler shows it again instead of building a
        /// new one, and CTRL_R reads its dates, filter and text box.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Gate for the search form's Closing handler. It is false while the browse is open, so
        /// closing only hides the form, and it is set true once the browse dialog returns.
        /// </summary>
        private static bool browseClosed;

        // business object
        private static FormBrowseDynamic oBrowse;
        /// <summary>
        /// Command row for the current menu. Its bar, bar2, parameter, store_proc, rep_file,
        /// VBrowse1 and EBrowse1 columns drive the titles, the query and the report file.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Built on the first load and kept, so refreshes and template loads only change parameter
        /// values. Any use before the first load fails on null.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Report style passed to ReportManager: 1 or 2 from the KindReport flag, and -1 until the
        /// first load.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// Column spec for the grid, taken from the dynamicreport row or from a template. Entries
        /// are separated by ';', and each begins with a field name followed by settings separated
        /// by ':'.
        /// </summary>
        private static string arrStrBrowse1;
        public static string idtemplate = "";
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string Ps = "";
        public static string Parameter = "";
        public static string ReportType = "";
        /// <summary>
        /// Key under which templates are stored in dynamicreport and dynamicreportDetail. It is
        /// chosen on the first load and also read by FrmDetailDynamicReport.
        /// </summary>
        public static string DynamicProcedure = "GLBK1_2.exe";
        /// <summary>
        /// Extra select columns and join clauses passed to the stored procedure. They stay empty
        /// unless a dynamicreport row is found.
        /// </summary>
        private static string _Select = "";
        private static string _Join = "";

        public override void Run()
        {
            string database = SysObj.M_ConnectString;
            Namespace = "GLBK1_2";
            try
            {
                // Everything below depends on this row, so a missing row ends the run before any
                // form opens.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                if (CommandInfo == null)
                {
                    ExMessageBox.Show(40, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Outside the ZalnoVel host the whole application shuts down. Inside the host
                    // it only returns.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                // The cast throws if the system variable is not a DateTime, and the catch below
                // then logs it.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // The parameter column holds up to two parts separated by ';'. For example,
                // "X;TIEN" gives Parameter "X" and ReportType "TIEN". Further parts are ignored,
                // and an empty column later becomes "*".
                string[] paraArr = CommandInfo["parameter"].ToString().Trim().Split(';');
                Parameter = paraArr[0];
                if (paraArr.Length > 1) ReportType = paraArr[1];

                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                // Languages other than V use the bar2 caption instead of bar.
                if (M_LAN != "V") _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                if (Parameter == "") Parameter = "*";
                // Modal, so Run returns only after the search form has closed.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Run returns normally.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Loads or refreshes the grid. With isFirstLoad true, it picks the procedure name, looks
        /// up the user's saved column template, builds the command, shows the browse modally and
        /// closes the search form when the browse returns. With false, it re-executes the saved
        /// command with new dates and filter and rebinds the grid. Ps and ReportType must already
        /// be set for the first load.
        /// </summary>
        public static void CallGridVouchers(
             bool isFirstLoad, 
             object StartDate,
            object EndDate,
            string filter,
            bool KindReport,
            string loai_ps)
        {
            try
            {
                if (isFirstLoad)
                {
                    DynamicProcedure = "GLBK1_2.exe";
                    // Only the TIEN report type depends on Ps. The values "1" and "2" select other
                    // procedure names, and any other value keeps the default.
                    if (ReportType == "TIEN")
                    {
                        if (Ps == "1") DynamicProcedure = "New1_GLBK1_2.exe";
                        if (Ps == "2") DynamicProcedure = "New2_GLBK1_2.exe";
                    }

                    oBrowse = new FormBrowseDynamic(SysObj, DynamicProcedure, "v_GLBK1_2");
                   
                    
                    // Returns at most one template row. Rows linked to this user through dmbcuser
                    // sort first, because ISNULL(b.id, -1) puts unmatched rows last, and then rows
                    // with the higher [default] value.
                    SqlCommand sql = new SqlCommand("select TOP 1 a.* from dynamicreport a LEFT JOIN dmbcuser b ON a.[procedure] = b.ma_file AND a.id = b.id\tAND b.user_name LIKE @user where a.[procedure] LIKE @procedure AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC");
                    sql.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = DynamicProcedure;
                    sql.Parameters.Add("@lan", SqlDbType.NVarChar).Value = M_LAN;
                    sql.Parameters.Add("@user", SqlDbType.NVarChar).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    DataTable tbtemp = SysObj.ExcuteReader(sql).Tables[0];
                    if (tbtemp.Rows.Count >= 1)
                    {
                        int index = 0;
                        // With TOP 1 the table has at most one row, so index stays 0. The loop
                        // could only move it to the last row whose default is 0.
                        for (int i = 0; i < tbtemp.Rows.Count; i++)
                        {
                            if (Convert.ToInt16(tbtemp.Rows[i]["default"]) == 0) index = i;
                        }
                        _Select = tbtemp.Rows[index]["select_cols"].ToString();
                        _Join = tbtemp.Rows[index]["join_clauses"].ToString();
                         arrStrBrowse1 = tbtemp.Rows[index]["browse"].ToString();
                    }

                    cmd = new SqlCommand();
                    // The procedure name from the command row is concatenated into the text. The
                    // five values are bound as parameters, and later calls update them by name.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @StartDate , @EndDate , @Condition, @Select, @Join";
                    // A date is formatted as eight digits, year then month then day, and an empty
                    // value is sent as "". The cast throws for any non-empty value that is not a
                    // DateTime.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = _Select;
                    cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = _Join;

                    // Copy detaches the result from the DataSet returned by ExcuteReader. A
                    // DataTable can belong to only one DataSet, so adding the original to
                    // DataSourceReport would throw.
                    DataTable tbct = SysObj.ExcuteReader(cmd).Tables[0].Copy();

                    tbct.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(tbct);
                    // The report style is fixed here, and refreshes do not change it.
                    KindStyleReport = KindReport ? 1 : 2;

                    // Handlers are attached only here, on the first load, because the browse
                    // object is created only on this path.
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.LoadTemplate += oBrowse_LoadTemplate;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V")
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    ToolBar ToolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;

                    // A template's browse string is used if one is set. Otherwise the command's
                    // column spec for the current language is the fallback.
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
                    
                    oBrowse.ObrowseView = tbct.DefaultView;

                    // The sort-on-label setting is queued at Background priority from Loaded, so
                    // it applies after the grid's higher-priority loading work has run.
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
                    // A DataSet rejects two tables with the same name, so the previous tbDetail is
                    // removed before the new one is added.
                    if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");

                    // On the refresh path only the parameter values change. The command text and
                    // procedure stay as built on the first load.
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Condition"].Value = filter;
                    cmd.Parameters["@Select"].Value = _Select;
                    cmd.Parameters["@Join"].Value = _Join;


                    DataTable tbct = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tbct.TableName = "tbDetail";
                    oBrowse.frmBrw.oBrowse.DataSource = tbct.DefaultView;


                    DataSourceReport.Tables.Add(tbct);
                    // Summaries are cleared and then rebuilt for the new rows on FieldLayouts[0],
                    // the layout the browse uses.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    GC.Collect();
                    GC.WaitForFullGCComplete();
                }

                // ShowDialog blocks until the browse closes. browseClosed is set before Close, so
                // the search form's Closing handler lets it close instead of hiding it.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GLBK1_2Browse";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reopens the search form for a new filter. It sets isFirstLoad false on the form. Closing
        /// is cancelled and the form hidden while the browse is open, so the instance is reused.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            SysFunc.GetControl(_frmSearch);
            // Focus is queued at Background priority, so it reaches the date box after the form
            // has become visible.
            _frmSearch.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmSearch.TxtStartDateTime.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                SysFunc.SetControl(_frmSearch);
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }
        /// <summary>
        /// Re-runs the saved command with a template's select and join, rebuilds the grid layout
        /// from its browse string and binds the new rows. tbInfo is copied out before
        /// DataSourceReport is replaced, so it must exist. The result goes in as tbPh, because tb
        /// and tbtam are the same table.
        /// </summary>
        private static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            arrStrBrowse1 = vbrowse;
            cmd.Parameters["@Select"].Value = select;
            cmd.Parameters["@Join"].Value = join;
            DataTable tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
            DataSourceReport = new DataSet();

            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
            DataTable tb = dt.Copy();
            tb.TableName = "tbMain";
            DataTable tbtam = tb;
            tbtam.TableName = "tbPh";

            DataSourceReport = new DataSet();
            DataSourceReport.Tables.Add(tbtam);
            DataSourceReport.Tables.Add(tbInfo.Copy());

            // The old layouts are cleared first, so the layout built from the new browse string
            // becomes FieldLayouts[0], which the summary code reads.
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, (oBrowse.frmBrw.oBrowse as JalroTra.BasicGridView), arrStrBrowse1, tb);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
            oBrowse.BrowseFields = arrStrBrowse1;
            oBrowse.frmBrw.oBrowse.DataSource = tb.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }
        private static void btnTemplate_Click(object sender, RoutedEventArgs e)
        {
            string lstBrw = arrStrBrowse1;
            string[] aBrw = lstBrw.Split(';');
            for (int i = 0; i < aBrw.Length; i++)
            {
                string t = aBrw[i];

                string[] ai = t.Split(':');

                for (int x = 0; x < ai.Length; x++)
                {
                    string xx = ai[x];
                    decimal outwidth = -1;
                    if (Decimal.TryParse(xx, out outwidth))
                    {
                        ai[x] = SysFunc.Round(oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields[ai[0]].CellWidthResolved, 0).ToString();
                    }
                    else if (ai[x].Equals("S") || ai[x].Equals("AVERAGE") || ai[x].Equals("MAX") || ai[x].Equals("MIN") || ai[x].Equals("COUNT") || ai[x].Contains(":ORDER") || ai[x].Contains("GROUP="))
                    {
                        ai[x] = " ";
                    }
                }
                t = string.Join(":", ai, 0, ai.Length);
                t = t.Replace(": ", "");

                string sum = "";
                foreach (Infragistics.Windows.DataPresenter.SummaryDefinition o in oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions)
                {
                    if (o.SourceFieldName == ai[0])
                    {
                        if (o.Calculator == Infragistics.Windows.DataPresenter.SummaryCalculator.Sum)
                            sum += ":S";
                        else if (o.Calculator == Infragistics.Windows.DataPresenter.SummaryCalculator.Average)
                            sum += ":AVERAGE";
                        else if (o.Calculator == Infragistics.Windows.DataPresenter.SummaryCalculator.Maximum)
                            sum += ":MAX";
                        else if (o.Calculator == Infragistics.Windows.DataPresenter.SummaryCalculator.Minimum)
                            sum += ":MIN";
                        else if (o.Calculator == Infragistics.Windows.DataPresenter.SummaryCalculator.Count)
                            sum += ":COUNT";
                    }
                }
                t += sum;
                string sort = "";
                for (int x = 0; x < oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Count; x++)
                {
                    FieldSortDescription o = oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields[x];
                    if (o.FieldName == ai[0])
                    {
                        sort = ":ORDER";
                        if (o.IsGroupBy)
                            sort = sort + ":GROUP=" + x.ToString();
                        break;
                    }
                }
                t += sort;
                aBrw[i] = t;
            }
            arrStrBrowse1 = string.Join(";", aBrw, 0, aBrw.Length);

            FormManageTemplateColumns manageForm = new FormManageTemplateColumns();
            manageForm._select = _Select;
            manageForm._join = _Join;
            manageForm._vbrowse = arrStrBrowse1;
            manageForm.ShowDialog();
            idtemplate = manageForm._id;
            
            if (!string.IsNullOrEmpty(manageForm._vbrowse) && !arrStrBrowse1.Equals(manageForm._vbrowse))
            {
                LoadTemplate(manageForm._vbrowse, manageForm._select, manageForm._join);
            }
        }
        private static void btnF11_Click(object sender, RoutedEventArgs e)
        {
            FrmSelectColumn fm = new FrmSelectColumn();
            fm.lstColumnUsed = arrStrBrowse1;
            fm.ShowDialog();
            if (!fm.isOk) return;
            _Select = fm._select;
            _Join = fm._join;
            arrStrBrowse1 = fm._browse;
            LoadTemplate(fm._browse, fm._select, fm._join);
        }
        private static void LoadTemplate(string _browse, string _select, string _join)
        {
            arrStrBrowse1 = _browse;
            cmd.Parameters["@Select"].Value = _select;
            cmd.Parameters["@Join"].Value = _join;
            DataTable tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
            DataSourceReport = new DataSet();

            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
            DataTable tb = dt.Copy();
            tb.TableName = "tbMain";
            DataTable tbtam = tb;
            tbtam.TableName = "tbPh";

            DataSourceReport = new DataSet();
            DataSourceReport.Tables.Add(tbtam);
            DataSourceReport.Tables.Add(tbInfo.Copy());

            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, (oBrowse.frmBrw.oBrowse as JalroTra.BasicGridView), arrStrBrowse1, tb);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
            oBrowse.BrowseFields = arrStrBrowse1;
            oBrowse.frmBrw.oBrowse.DataSource = tb.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }
        /// <summary>
        /// Refresh handler: reads the dates and filter again from the hidden search form and reuses
        /// the first-load command. KindReport only matters on the first-load path.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;

            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value
                , _frmSearch.TxtEndDateTime.Value, _frmSearch.GetFilter(), KindReport,_frmSearch.txtPS.Text);
        }
        /// <summary>
        /// Previews the report file named in the command row, using the style set on the first
        /// load. tbDetail goes through DSCopyWithFilter before Preview and ResetFilter after it, in
        /// that order.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oRpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");

            oRpt.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");

        }
    }
}
