/*
 * Runs the report. Run loads the command row for the menu id and shows the filter form modally.
 * The form's OK calls QueryData, which on first use builds a browse window through
 * CallGridVouchers and shows it; on later calls it reruns the same SqlCommand and rebinds the open
 * grid. State lives in static fields shared by these methods: the form, the command row, the
 * command, the last account pattern and report kind, and the result DataSet. Keys on the browse
 * window rerun the query (Ctrl+R), reopen the filter form (Ctrl+L) or preview the printed report
 * (F7).
 */
using System;
using SmReport;
using System.Data;
using LorlaNor;
using JalroTra;

namespace GLSD2A
{
    internal class StartUp : StartupBase
    {
        #region Chuoi

        /// <summary>
        /// Holds tbDetail, tbTongDorsarel and tbInfo after each query; F7 passes the whole set to
        /// the report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        static FrmLoc _frmSearch;
        /// <summary>
        /// Set once the first browse window closes, which lets the filter form's Closing handler
        /// allow a real close.
        /// </summary>
        static bool browseClosed;
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Command row for the menu id. It supplies store_proc, rep_file, the bar and bar2 titles,
        /// and the Vbrowse and Ebrowse layout strings.
        /// </summary>
        static DataRow CommandInfo;
        /// <summary>
        /// M_IP_TIEN and M_IP_TIEN_NT are used as number format strings for the two totals;
        /// M_ma_nt0 goes into the tbInfo header row.
        /// </summary>
        public static string M_ma_nt0, M_IP_TIEN_NT = string.Empty, M_IP_TIEN = string.Empty;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Created by CallGridVouchers and reused by every refresh, which changes only its
        /// parameter values.
        /// </summary>
        static System.Data.SqlClient.SqlCommand cmd;
        #endregion

        #region Bien
        /// <summary>
        /// Tk keeps the last account pattern for Ctrl+R. StartDate keeps the last date as an
        /// eight-digit yyyyMMdd string, or an empty string.
        /// </summary>
        static string Tk = string.Empty, Tk_du = string.Empty, Tk_KoGT = string.Empty, StartDate = string.Empty, EndDate = string.Empty;
        /// <summary>
        /// KindStyleReport is 1 for the first report kind and 2 for the second, matching
        /// GetTableShow's cases, and is handed to ReportManager.
        /// </summary>
        static int KindStyleReport = -1, NoCo = 1;
        #endregion

        /// <summary>
        /// Reads the command row and money formats, then shows the filter form modally. Everything
        /// after that happens from the form's OK and the browse window's key events while
        /// ShowDialog blocks.
        /// </summary>
        public override void Run()
        {
            try
            {               
                /*Gán namespace của ứng dụng*/
                StartupBase.Namespace = StartupBase.Namespace = "GLSD2A";
                #region Get Default Command

                // Menu_Id, set by App from the first command-line argument or its default, selects
                // the command row.
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // Without a command row there is no procedure, layout or report file to use.
                // Shutdown is skipped when the process is named ZalnoVel, so that process keeps
                // running.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(10, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                        System.Windows.Application.Current.Shutdown();
                    return;
                }
                #endregion
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                // The cast needs the M_NGAY_KY1 system variable to hold a DateTime.
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                
                _frmSearch = new FrmLoc();
                // Reset before the form opens, so its Closing handler keeps cancelling closes
                // while a browse window is open.
                browseClosed = false;
             
                // The title comes from bar and is replaced by bar2 for any language other than V;
                // Cat_Dau is applied to both.
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (StartupBase.M_LAN != "V")
                    _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                _frmSearch.ShowDialog();
            }
            catch (Exception exc)
            {
                SmErrorLib.ErrorLog.CatchMessage(exc);
            }
        }

        /// <summary>
        /// First-query path. It stores the account pattern and report kind, builds the tbInfo
        /// header row, creates the command that QueryData later reuses, runs it, names the two
        /// result tables and builds a browse window bound to the detail rows. The window is not
        /// shown here; QueryData shows it after adding the totals.
        /// </summary>
        public static void CallGridVouchers(string tk, string ten_tk, object StartDate, object ma_dvcs, bool KindReport)
        {
            try
            {

                #region More Param

                Tk = tk;
                KindStyleReport = (KindReport ? 1 : 2);
                
                // An empty date becomes an empty string, otherwise yyyyMMdd. The tbInfo row below
                // casts the date to DateTime in either case.
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                
                #endregion

                #region Outside Information

                // One-row header table for the printed report: the date as dd-MM-yyyy, the account
                // pattern, its name, the debit/credit choice and the home currency code.
                DataTable dt = new DataTable("tbInfo");
                dt.Columns.Add("StartDateTime");
                dt.Columns.Add("tk");
                dt.Columns.Add("ten_tk");
                dt.Columns.Add("no_co");
                dt.Columns.Add("ma_nt0");
                dt.Rows.Add(
                        string.Format("{0:dd-MM-yyyy}", (DateTime)StartDate),
                         tk,
                         ten_tk,
                        _frmSearch.txtghi_no_co.Text.Trim(),
                        M_ma_nt0);

                #endregion

                cmd = new System.Data.SqlClient.SqlCommand();
                // Only the procedure name comes from the command row. The four values travel as
                // VarChar parameters in the order StartDate, Ma_dvcs, noco, tk.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString() + " @StartDate,@Ma_dvcs,@noco,@tk";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                cmd.Parameters.Add("@noco", SqlDbType.VarChar).Value = _frmSearch.txtghi_no_co.Text.Trim();
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = Tk;

                // Table 0 holds the detail rows and table 1 the totals; QueryData later reads the
                // first row of table 1.
                DataSourceReport = JalroTra.Sql.ExcuteReader(cmd);
                DataSourceReport.Tables[0].TableName = "tbDetail";
                DataSourceReport.Tables[1].TableName = "tbTongDorsarel";
                DataSourceReport.Tables.Add(dt);
                // The grid shows the default view of the detail table, using the layout string
                // GetTableShow picks for the current report kind.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, DataSourceReport.Tables[0].DefaultView, GetTableShow(KindStyleReport));
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                // Editing is turned off in two places: the grid's field settings and the toolbar's
                // btnEdit button.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // DataGrid_Loaded attaches the bold-row styling once the grid has loaded.
                oBrowse.DataGrid.Loaded += DataGrid_Loaded;
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as  System.Windows.Controls.Button).IsEnabled = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (StartupBase.M_LAN != "V")
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            }
            catch (Exception exc)
            {
                SmErrorLib.ErrorLog.CatchMessage(exc);
            }
        }

        /// <summary>
        /// Adds a handler that reapplies row font weight each time the records in view change.
        /// Records without a presenter are skipped; rows whose bold column is 1 become bold and all
        /// others normal. The Loaded handler then removes itself, so the styling handler is added
        /// only once for this grid.
        /// </summary>
        static void DataGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args)=> {
                
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var dataRecord = grid.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
                    if (dataRecord != null)
                    {
                        var rp = Infragistics.Windows.DataPresenter.RecordPresenter.FromRecord(dataRecord);
                        if (rp != null && dataRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            if ((dataRecord.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                            {
                                rp.FontWeight = System.Windows.FontWeights.Bold;
                            }
                            else
                            {
                                rp.FontWeight = System.Windows.FontWeights.Normal;
                            }
                        }
                    }
                }
            };
            grid.Loaded -= DataGrid_Loaded;
        }
        /// <summary>
        /// Called by the filter form's OK and by Ctrl+R. With isFirstLoad true it hands off to
        /// CallGridVouchers; otherwise it reruns the saved command with new values and rebuilds the
        /// open grid's field layout and sums. In both cases it then writes the grand-total row from
        /// tbTongDorsarel, and either shows the browse window modally or reselects the active
        /// record.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string tk, string ten_tk, object StartDate, object ma_dvcs, bool KindReport)
        {
            try
            {
                Tk = tk;
                KindStyleReport = (KindReport ? 1 : 2);

                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);

                // Computed before the branch because the refresh path rebuilds the grid's fields
                // from this layout string.
                string TableShowDefault = GetTableShow(KindStyleReport);

                if (isFirstLoad)
                {
                    CallGridVouchers(tk,ten_tk, StartDate, ma_dvcs, KindReport);
                }
                else
                {
                    // The refresh path casts the date directly, so it needs a DateTime value here.
                    DateTime dateValue = (DateTime)StartDate;
                    string date = dateValue.ToString("yyyyMMdd");

                    
                    // Reusing cmd requires CallGridVouchers to have run once; only the parameter
                    // values change.
                    cmd.Parameters["@StartDate"].Value = date;
                    cmd.Parameters["@Ma_dvcs"].Value = ma_dvcs;
                    cmd.Parameters["@noco"].Value = _frmSearch.txtghi_no_co.Text.Trim();
                    cmd.Parameters["@tk"].Value = tk;

                    DataSourceReport = JalroTra.Sql.ExcuteReader(cmd);

                    System.Data.DataTable dt = DataSourceReport.Tables[0];
                    // The old field layouts are dropped and rebuilt from the new detail table, so
                    // the columns follow a change of report kind or debit/credit choice.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    Infragistics.Windows.DataPresenter.FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, TableShowDefault, dt);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    LorlaNor.SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, TableShowDefault);
                    oBrowse.DataGrid.DataSource = dt.DefaultView;
                    // The refreshed grid starts with no summary definitions before
                    // UpdateSumaryFields runs on the new data.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    //-- Add tong dorsarel tung the NO/CO
                    oBrowse.UpdateSumaryFields();
                    //== Add Outside Info
                    DataTable dt_Info = new DataTable("tbInfo");
                    dt_Info.Columns.Add("StartDateTime");
                    dt_Info.Columns.Add("tk");
                    dt_Info.Columns.Add("ten_tk");
                    dt_Info.Columns.Add("no_co");
                    dt_Info.Columns.Add("ma_nt0");
                    dt_Info.Rows.Add(
                            string.Format("{0:dd-MM-yyyy}", (DateTime)StartDate),
                             tk,
                             ten_tk,
                            _frmSearch.txtghi_no_co.Text.Trim(),
                            M_ma_nt0);

                    // The tables are renamed and tbInfo appended again because ExcuteReader
                    // returned a new DataSet that replaced the one built earlier.
                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    DataSourceReport.Tables[1].TableName = "tbTongDorsarel";
                    DataSourceReport.Tables.Add(dt_Info);
                }

                // A txtghi_no_co value of 1 picks the debit balance columns du_no and du_no_nt;
                // any other value picks du_co and du_co_nt.
                string column = _frmSearch.txtghi_no_co.Text.Trim() == "1" ? "du_no" : "du_co";
                string columnNT = _frmSearch.txtghi_no_co.Text.Trim() == "1" ? "du_no_nt" : "du_co_nt";

                // Totals come from the first row of tbTongDorsarel; null or unparsable values
                // become 0. For example, with choice 2 it reads du_co_nt and du_co, formatted with
                // M_IP_TIEN_NT and M_IP_TIEN.
                decimal total_NT = DecimalTryParse(DataSourceReport.Tables[1].Rows[0][columnNT]);
                decimal total = DecimalTryParse(DataSourceReport.Tables[1].Rows[0][column]);
                // The label goes in the account-name column (ten_tk for language V, ten_tk2
                // otherwise), with the foreign-currency and home-currency totals beside it.
                oBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2",columnNT, column }, new string[] { M_LAN == "V" ? "Tổng cộng:" : "Total:", DecimalTryParse(total_NT).ToString(M_IP_TIEN_NT), DecimalTryParse(total).ToString(M_IP_TIEN) });
                // On first load, ShowDialog blocks until the browse window closes. Setting
                // browseClosed first lets the filter form's Closing handler allow the Close call
                // that follows, which in turn ends Run's ShowDialog.
                if (isFirstLoad)
                {
                    /*Thiết lập ngôn ngữ cho form dữ liệu*/
                    oBrowse.frmBrw.LanguageID = "GLSD2ABrowse";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
                else oBrowse.SetActiveRecord();
                //== Edit du lieu
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button).IsEnabled = false;
            }
            catch (Exception exc)
            {
                SmErrorLib.ErrorLog.CatchMessage(exc);
            
            }
        }

        #region oBrowse Events

        /// <summary>
        /// Reruns the query with the form's current date, name, unit and template, but with the
        /// saved Tk pattern. A template of 1, or a value that is not an integer, gives KindReport
        /// true; any other integer gives false.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            int KindReportType = 1;
            if (!Int32.TryParse(_frmSearch.cbmau_bc.Value.ToString(), out KindReportType))
                KindReportType = 1;
            KindReport = (KindReportType == 1);
            //+ Truy tìm
            //Param for stored
            QueryData(false, Tk, _frmSearch.lblNameAccount.Text, _frmSearch.TxtStartDateTime.Value, _frmSearch.txtMaDVCS.Text, KindReport);

        }

        /// <summary>
        /// Shows the filter form again and switches it to refresh mode. Closing it then only hides
        /// it while the browse window is open, so the same instance keeps its values.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, the form's next OK refreshes the open grid through QueryData
            // instead of opening a new browse window.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = System.Windows.Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();

            _frmSearch.Closing += (ss, ee) =>
            {
                // Once the browse window has closed, the close goes through normally.
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Closes the window that hosts the browse grid passed as sender.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((sender as LorlaNor.SM.FormBrowse.FormBrowse).frmBrw).Close();
        }

        /// <summary>
        /// Previews the report file named in rep_file with the current report kind and all three
        /// tables of DataSourceReport.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rptMgr = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            rptMgr.Preview(DataSourceReport);
        }
        #endregion

        /// <summary>
        /// Hàm trả về tiêu đề và fieldName của cột
        /// </summary>
        public static string GetTableShow(int KindReport)
        {

            // Takes the first |-separated part of Vbrowse1 or Vbrowse2 when the M_LAN option is V,
            // or of Ebrowse1 or Ebrowse2 otherwise. A KindReport other than 1 or 2 leaves the
            // string empty.
            string value = string.Empty;
            switch (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] temp1 = CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (temp1.Length > 0)
                                value = temp1[0];
                            break;

                        case 2:
                            string[] temp2 = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (temp2.Length > 0)
                                value = temp2[0];
                            break;
                    }
                    break;

                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] temp1 = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (temp1.Length > 0)
                                value = temp1[0];
                            break;

                        case 2:
                            string[] temp2 = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (temp2.Length > 0)
                                value = temp2[0];
                            break;
                    }
                    break;
            }
            // The layout is then rewritten for the debit/credit choice. With 1, so_du becomes
            // du_no, and a field named so_du_nt already becomes du_no_nt through that same
            // Replace; with 2 it becomes du_co. Column captions are renamed in the current
            // language, and template 1 also renames the foreign-currency caption.
            if (StartupBase.M_LAN.Equals("V"))
            {

                if (_frmSearch.txtghi_no_co.Text.Trim().Equals("1"))
                {
                    value = value.Replace("so_du", "du_no");
                    value = value.Replace("Số dư", "Dư nợ");
                    if (_frmSearch.cbmau_bc.Value.ToString().Trim().Equals("1"))
                    {
                        value = value.Replace("so_du_nt", "du_no_nt");
                        value = value.Replace("Số dư n.tệ", "Dư nợ n.tệ");
                    }
                }
                if (_frmSearch.txtghi_no_co.Text.Trim().Equals("2"))
                {
                    value = value.Replace("so_du", "du_co");
                    value = value.Replace("Số dư", "Dư có");
                    if (_frmSearch.cbmau_bc.Value.ToString().Trim().Equals("1"))
                    {
                        value = value.Replace("so_du_nt", "du_co_nt");
                        value = value.Replace("Số dư n.tệ", "Dư có n.tệ");
                    }
                }
            }
            else
            {
                if (_frmSearch.txtghi_no_co.Text.Trim().Equals("1"))
                {
                    value = value.Replace("so_du", "du_no");
                    value = value.Replace("Balance", "Debit balance");
                    if (_frmSearch.cbmau_bc.Value.ToString().Trim().Equals("1"))
                    {
                        value = value.Replace("so_du_nt", "du_no_nt");
                        value = value.Replace("FC balance", "FC dedit balance");
                    }
                }
                if (_frmSearch.txtghi_no_co.Text.Trim().Equals("2"))
                {
                    value = value.Replace("so_du", "du_co");
                    value = value.Replace("Balance", " Credit balance");
                    if (_frmSearch.cbmau_bc.Value.ToString().Trim().Equals("1"))
                    {
                        value = value.Replace("so_du_nt", "du_co_nt");
                        value = value.Replace("FC balance", "FC credit balance");
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Picks part 1 of the |-separated browse string when NoCo is 1, or part 3 for any other
        /// NoCo, for the language and report kind given. With fewer than two parts, or a KindReport
        /// other than 1 or 2, the result is empty.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport,int NoCo)
        {

            string value = string.Empty;
            switch (StartupBase.M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            string[] temp1 = CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (temp1.Length > 1)
                                if (NoCo == 1)
                                    value = temp1[1];
                                else value = temp1[3];
                            break;

                        case 2:
                            string[] temp2 = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (temp2.Length > 1)
                                if (NoCo == 1)
                                    value = temp2[1];
                                else value = temp2[3];
                            break;
                    }
                    break;

                default:
                    switch (KindReport)
                    {
                        case 1:
                            string[] temp1 = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (temp1.Length > 1)
                                if (NoCo == 1)
                                    value = temp1[1];
                                else value = temp1[3];
                            break;

                        case 2:
                            string[] temp2 = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (temp2.Length > 1)
                                if (NoCo == 1)
                                    value = temp2[1];
                                else value = temp2[3];
                            break;
                    }
                    break;
            }
            
            return value;
        }
        #region Method
        /// <summary>
        /// Converts any value to decimal through its string form, parsed with the current culture.
        /// Null, DBNull and text that does not parse all give 0, because TryParse leaves 0 on
        /// failure.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            if (value == null)
                return 0;
            decimal temp;
            decimal.TryParse(value.ToString(), out temp);
            return temp;
        }

        #endregion
    }
}
