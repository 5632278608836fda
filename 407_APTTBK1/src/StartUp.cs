/*
 * Runs a filtered report in WPF. Run looks up the command row for Menu_Id and shows the FrmLoc
 * filter form modally. CallGridVouchers executes the command's stored procedure with the chosen
 * dates, flag and filter. On a first load it builds the FormBrowse grid, hooks its F7, CTRL_R and
 * CTRL_L events and shows it modally; on later loads it refreshes that grid in place. All state
 * lives in static fields, so Run must set CommandInfo first, and the refresh path needs oBrowse
 * from an earlier first load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;
using System.Data.SqlClient;
using System.Diagnostics;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.Editors;
using SysLib;
using System.Windows.Threading;


namespace APTTBK1
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Set in Run from system variable M_NGAY_KY1 and option M_MA_NT0, and exposed as public
        /// statics.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;

        /// <summary>
        /// Runs on the calling thread and returns only after the filter form closes; any exception
        /// along the way is logged rather than rethrown.
        /// </summary>
        public override void Run()
        {
            Namespace = this.GetType().Namespace;


            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(2490, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Outside the ZalnoVel host the whole application shuts down; inside it, only
                    // this run ends.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // The unboxing cast throws if the variable is not a DateTime, and the catch below
                // logs it.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();                
                // Stays false until the grid dialog returns; the Closing handler hooked on CTRL_L
                // reads it to choose between hiding this form and really closing it.
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// -1 until the first CallGridVouchers; then 1 when KindReport is true and 2 when false. It
        /// selects the layout table in GetTableShow and is passed to ReportManager on F7.
        /// </summary>
        static int KindStyleReport = -1;
        

        /// <summary>
        /// Holds the latest query result as table tbDetail; F7 prints from a copy of it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, object EndDatePtt, string intt, string filter, bool KindReport)
        {
            try
            {
                KindStyleReport = KindReport ? 1 : 2;
                DataTable dt;
                
                if (isFirstLoad)
                {
                   
                    // Only the procedure name is joined into the text; the values go in as
                    // parameters. A date whose ToString is empty is sent as an empty string,
                    // otherwise as eight digits in yyyyMMdd form. A non-empty value that is not a
                    // DateTime throws on the cast and lands in the catch below.
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @Ngay_ct1 , @Ngay_ct2 ,@Ngay_ct2_ptt,@In_tt, @cKey";
                    cmd.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Ngay_ct2_ptt", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDatePtt.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDatePtt);
                    cmd.Parameters.Add("@In_tt", SqlDbType.Char).Value = intt;

                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar).Value = filter;

                    // Copy gives a table with no owning DataSet, which DataSourceReport.Tables.Add
                    // needs; a table still owned by the returned DataSet would be rejected.
                    dt = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    dt.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dt);
                    // The grid's columns come from the layout table that GetTableShow picks for
                    // the current language and kind.
                    oBrowse = new FormBrowse(SysObj, dt.DefaultView, GetTableShow(KindStyleReport));
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                   
                    if (M_LAN.Equals("V"))
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString().Trim() + ", ngày báo cáo: " + string.Format("{0:dd-MM-yyyy}", EndDatePtt));
                    else
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString().Trim() + ", date: " + string.Format("{0:dd-MM-yyyy}", EndDatePtt));
                    oBrowse.SetRowColorByTag("tag", "0");
                }
                else
                {
                    // The layout table is looked up again because the report kind may differ from
                    // the previous run.
                    string tableName = GetTableShow(KindStyleReport);

                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @Ngay_ct1 , @Ngay_ct2 ,@Ngay_ct2_ptt,@In_tt, @cKey";
                    cmd.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Ngay_ct2_ptt", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDatePtt.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDatePtt);
                    cmd.Parameters.Add("@In_tt", SqlDbType.Char).Value = intt;

                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar).Value = filter;

                    dt = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    dt.TableName = "tbDetail";
                    if (M_LAN.Equals("V"))
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString().Trim() + ", ngày báo cáo: " + string.Format("{0:dd-MM-yyyy}", EndDatePtt));
                    else
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString().Trim() + ", date: " + string.Format("{0:dd-MM-yyyy}", EndDatePtt));

                    // Layouts and sum fields are rebuilt before the new DataSource is set, so the
                    // columns match the possibly changed layout table.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableName, dt);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableName);
                    oBrowse.DataGrid.DataSource = dt.DefaultView;

                    // Replaces the earlier result; adding a second table named tbDetail would
                    // throw DuplicateNameException.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                    {
                        DataSourceReport.Tables.Remove("tbDetail");
                    }
                    DataSourceReport.Tables.Add(dt);
                    // Old summaries are cleared before UpdateSumaryFields rebuilds them for the
                    // new layout.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    oBrowse.SetActiveRecord();

                }
                // ShowDialog blocks until the grid closes. Setting browseClosed first lets the
                // Closing handler pass, so the filter form really closes and Run's ShowDialog
                // returns.
                if (isFirstLoad) {
                    oBrowse.frmBrw.LanguageID = typeof(StartUp).Namespace + "_1";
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
        /// Reopens the filter form for another run. isFirstLoad false makes the next run refresh
        /// the open grid instead of creating a new one. While the grid is open, closing is
        /// cancelled and the form is only hidden, so it survives for reuse.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {

            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Background priority defers the focus call until the newly visible form has been laid
            // out.
            _frmSearch.Dispatcher.BeginInvoke((Action)(() =>
            {
                _frmSearch.txtNgayDuocTT.Focus();
            }), DispatcherPriority.Background);
            _frmSearch.Closing += (ss, ee) =>
            {               
                if (browseClosed) return;
                ee.Cancel = true;               
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }



        /// <summary>
        /// Refreshes the open grid from the filter form's current values. A cbMauBaoCao2 value of
        /// "1" gives KindReport false (kind 2); any other value gives kind 1.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
            {
                KindReport = false;
            }
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.txtNgayDuocTT.Value, _frmSearch.txtInHDdatattoan.Text.Trim(), _frmSearch.GetFilter(), KindReport);
        
        }
        /// <summary>
        /// Prints only rows whose trimmed tag is "1", working on a copy so the grid's data stays
        /// intact. Matching rows go into an array first, because removing rows while enumerating
        /// Rows would throw.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            DataSet dsPrint = DataSourceReport.Copy();


            var cRows = (from DataRow x in dsPrint.Tables["tbDetail"].Rows where x["tag"].ToString().Trim() != "1" select x).ToArray();
            foreach (DataRow dr in cRows)
            {
                dsPrint.Tables["tbDetail"].Rows.Remove(dr);
            }            
            ReportManager _rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            _rpt.Preview(dsPrint);
        }
        /// <summary>
        /// Shared by Run, CTRL_L and CTRL_R; hidden rather than closed while the grid is open, so
        /// the same instance is reused.
        /// </summary>
        static FrmLoc _frmSearch;
        static bool browseClosed;
        /// <summary>
        /// Created on the first load and reused by every refresh.
        /// </summary>
        static FormBrowse oBrowse;
        /// <summary>
        /// Set in Run; every method here reads columns such as store_proc, bar, rep_file and the
        /// browse table names from it.
        /// </summary>
        static DataRow CommandInfo;
        static SqlCommand cmd;
        /// <summary>
        /// Reads M_LAN again and upper-cases it: "V" selects Vbrowse1 or Vbrowse2, any other
        /// language Ebrowse1 or Ebrowse2. A kind other than 1 or 2, such as the initial -1, returns
        /// an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string tbName = string.Empty;
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            tbName = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            tbName = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }                    
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            tbName = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            tbName = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return tbName;
        
        }
    }
   
}
