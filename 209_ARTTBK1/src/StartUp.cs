/*
 * Runs one report command. Run looks up the menu's command row, reads option values and opens the
 * filter form modally, and that form's OK handler calls CallGridVouchers. The first call builds a
 * stored-procedure command and loads its first result table into the shared DataSourceReport as
 * tbDetail. It then opens a browse window whose F7, CTRL_R and CTRL_L handlers preview the report,
 * re-query, and reopen the filter. Later calls reuse the same command and browse, swapping in a
 * new tbDetail and rebuilding the grid layout. All of this shares static state, so Run must set
 * CommandInfo and the filter form before any grid call, and the first-load call must come first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using Application = System.Windows.Application;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using SmErrorLib;
using StartupBase = JalroTra.StartupBase;

namespace ARTTBK1
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds tbDetail from the query and tbInfo from the filter form. Each table is removed
        /// before it is re-added because table names in a DataSet must be unique.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet(); //Data source of Report
        /// <summary>
        /// Set to 1 or 2 on each grid call; it picks both the browse layout and the report style,
        /// and stays -1 until the first call.
        /// </summary>
        private static int KindStyleReport = -1;
        public static DateTime M_ngay_ct0; public static string M_ma_nt0;
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Becomes true only after the browse dialog closes. Until then the filter form's Closing
        /// handler cancels any close and just hides the form.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Command row for Menu_Id; it supplies the stored procedure name, report file, titles and
        /// browse layout columns.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Created on first load and reused with new parameter values by every later query.
        /// </summary>
        private static SqlCommand cmd;
        
        public override void Run()
        {
            Namespace = "ARTTBK1";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                M_LAN = SysObj.GetOption("M_LAN").ToString();
                // Without a command row nothing can run: a message is shown and the application
                // shuts down, unless the current process has the name checked here.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(2490, SysObj,"Chưa khai báo command hoặc command ngầm định sai!","",MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    
                    return;
                }
                #region PhatSinh_Load
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // The cast throws if the system variable is not a DateTime; the catch below logs
                // it and the filter form is never shown.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                #endregion

                _frmSearch = new FrmLoc();
                browseClosed = false;

                // An exact match on "V" picks the bar column; any other language uses bar2.
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                // Blocks until the filter form really closes, which only happens after the browse
                // dialog ends (see browseClosed).
                _frmSearch.ShowDialog();
            }
                catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #region test
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, object EndDatePtt,
            string intt, string filter,bool KindReport)
        {
            try
            {
                // True maps to 1 and false to 2; the filter form passes true unless its currency
                // choice is "1".
                KindStyleReport = KindReport == true ? 1 : 2;
                var GridView = GetTableShow(KindStyleReport);

                
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // Only the procedure name is concatenated; the five values go in as
                    // parameters, in this order.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] +
                                          " @Ngay_ct1 , @Ngay_ct2 ,@Ngay_ct2_ptt,@In_tt, @cKey";
                    // Empty text becomes "", and anything else is cast to DateTime and sent as
                    // eight digits: year, month and day with no separators.
                    cmd.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}",(DateTime)StartDate);
                    cmd.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}",(DateTime)EndDate);
                    cmd.Parameters.Add("@Ngay_ct2_ptt", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDatePtt.ToString()) ? "" : string.Format("{0:yyyyMMdd}",(DateTime)EndDatePtt);
                    cmd.Parameters.Add("@In_tt", SqlDbType.Char).Value = intt;
                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar).Value = filter;

                    // The copy is detached from the reader's DataSet, so it can be renamed and
                    // added to DataSourceReport.
                    var tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tbDetail.TableName = "tbDetail";


                    DataSourceReport.Tables.Add(tbDetail);

                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, GridView);

                    oBrowse.F7 += (sender, e) =>
                    {
                        // Works on a copy so removing rows leaves the browse data untouched; only
                        // rows whose trimmed tag is "1" reach the report, together with tbInfo.
                        var tempDataSourceReport = DataSourceReport.Copy();
                        var arrRow = tempDataSourceReport.Tables["tbDetail"].Rows.Cast<DataRow>()
                              .Where(x => x["tag"].ToString().Trim() != "1").ToArray();
                        foreach (var row in arrRow)
                        {
                            tempDataSourceReport.Tables["tbDetail"].Rows.Remove(row);
                        }

                        
                        var report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
                        report.Preview(tempDataSourceReport);


                    };
                    oBrowse.CTRL_R += (sender, e) =>
                    {
                        // Re-reads the filter form's current values and reloads in place through
                        // the later-call branch.
                        bool isbreak = !_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1");

                        CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value,
                            _frmSearch.txtNgayDuocTT.Value, _frmSearch.txtInHDdatattoan.Text.Trim(), _frmSearch.GetFilter(), isbreak);
                    };
                    oBrowse.CTRL_L += (sender, e) =>
                    {
                        // Marks the form so its next OK replaces tbInfo and re-queries into this
                        // browse instead of opening a new one.
                        _frmSearch.isFirstLoad = false;
                        _frmSearch.Visibility = Visibility.Visible;
                        // Focus is queued at Background priority so it runs after the form has
                        // become visible.
                        _frmSearch.Dispatcher.BeginInvoke( new Action(() => _frmSearch.txtNgayDuocTT.Focus()), System.Windows.Threading.DispatcherPriority.Background);
                        // While the browse is open, closing the filter form is cancelled and
                        // turned into hiding; each CTRL_L press adds one more such handler.
                        _frmSearch.Closing += (ss, ee) =>
                        {
                            if (browseClosed) return;
                            ee.Cancel = true;
                            _frmSearch.Visibility = Visibility.Hidden;
                        };
                    }; 

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;


                    oBrowse.SetRowColorByTag("tag", "0");
                }
                else
                {
                    // Reuses the parameters created on first load, so a first-load call must have
                    // run before this branch.
                    cmd.Parameters["@Ngay_ct1"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}",(DateTime)StartDate);
                    cmd.Parameters["@Ngay_ct2"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}",(DateTime)EndDate);
                    cmd.Parameters["@Ngay_ct2_ptt"].Value = string.IsNullOrEmpty(EndDatePtt.ToString()) ? "" : string.Format("{0:yyyyMMdd}",(DateTime)EndDatePtt);
                    cmd.Parameters["@In_tt"].Value = intt;
                    cmd.Parameters["@cKey"].Value = filter;

                    var tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    // Removed before the new table is added, since the DataSet cannot hold two
                    // tables named tbDetail.
                    DataSourceReport.Tables.Remove("tbDetail");
                    tbDetail.TableName = "tbDetail";

                    // Layouts are rebuilt from GetTableShow because the report kind, and so the
                    // column set, may differ from the previous query.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    var fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView,
                        GridView, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView,
                        GridView);

                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;

                    DataSourceReport.Tables.Add(tbDetail);



                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    
                    oBrowse.UpdateSumaryFields();

                    oBrowse.SetActiveRecord();
                }
                
                // The title adds the report date formatted as day-month-year, with label text
                // chosen by language.
                if (M_LAN.Equals("V")) 
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString().Trim() + ", ngày báo cáo: " + string.Format("{0:dd-MM-yyyy}", EndDatePtt));
                else 
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString().Trim() + ", date: " + string.Format("{0:dd-MM-yyyy}", EndDatePtt));
                // Only the first call shows the browse. ShowDialog blocks until the browse closes;
                // browseClosed then lets the filter form close, which ends Run's own ShowDialog.
                // Later calls just refresh the browse that is already open.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ARTTBK1_1";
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
        #endregion

        public static string GetTableShow(int KindReport)
        {
            var result = string.Empty;

            // The language code is compared after ToUpper, so "v" also selects the Vbrowse
            // columns; any other language uses Ebrowse.
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    // Any kind other than 1 or 2 leaves the result empty.
                    switch (KindReport)
                    {
                        case 1: result = CommandInfo["Vbrowse1"].ToString(); break;
                        case 2: result = CommandInfo["Vbrowse2"].ToString(); break;
                    }
                    break;
                default:
                    switch (KindReport) 
                    {
                        case 1: result = CommandInfo["Ebrowse1"].ToString(); break;
                        case 2: result = CommandInfo["Ebrowse2"].ToString(); break;
                    }                    
                    break;
            }
            return result;
        }
        
    }
}
