/*
 * Drives the report. Run loads the menu's command row and then either shows the filter form, or,
 * when a second start parameter is given, fills the filter from a saved setting and goes straight
 * to the report. CallGridVouchers runs the stored procedure named in the command row and shows or
 * refreshes one FormBrowse grid over the result. The form, command, browse window and
 * DataSourceReport are static and shared across runs, so the first call must pass isFirstLoad true
 * before any refresh. From the browse, CTRL+L reopens the filter, CTRL+R reruns with the last
 * filter, and F7 previews tagged rows as a report.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using System;
using System.Collections.Generic;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using Sys = DalnoLio.Sys;
using Sql = DalnoLio.Sql;

namespace Arttbk3
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds tbInfo and tbDetail for the report engine; each run replaces them by name.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DataTable DtGroupInfo = null;
        private static FrmLoc _frmSearch;
        /// <summary>
        /// 1 for the M_MA_NT0 layout and 2 for the other-currency layout; set by each
        /// CallGridVouchers call and read later by the F7 and detail handlers.
        /// </summary>
        private static int KindStyleReport = -1; 
        private static FormBrowse oBrowse;
        private static DataRow CommandInfo;       
        /// <summary>
        /// Kept after the first run so a refresh only swaps parameter values and re-executes the
        /// same procedure call.
        /// </summary>
        private static SqlCommand cmd;
        private static DataTable tbDetail;       
        // Set in Run: the static CallGridVouchers cannot read the instance's Parameters.
        private static bool IsNv;
        public override void Run()
        {
            Namespace = "Arttbk3";
            try
            {
                // Without a command row for Menu_Id, nothing is shown and the process ends.
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                if (CommandInfo == null) return;
                _frmSearch = new FrmLoc
                    {
                        Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString())
                    };
                // A second start parameter names a saved setting; with it the filter dialog is not
                // shown.
                IsNv = Parameters != null && Parameters.Length > 1;
                if (IsNv) ShowBc();
                else _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {

            }
            // The process exits once the dialog or report window closes, whether or not an
            // exception was raised above.
            System.Environment.Exit(0);
        }
        private void ShowBc()
        {
            // The saved content is a semicolon-separated string whose second item is the day
            // interval; no row, or fewer than two items, shows nothing. Example: content "x;45"
            // gives so_ngay 45.
            var ma_bc = Parameters[1].ToString();
           
            var cmd = new SqlCommand("SELECT content FROM dmcbnv WHERE name = @Name");
            cmd.Parameters.Add("@Name", SqlDbType.VarChar).Value = ma_bc;
            var obj = Sql.ExcuteScalar(cmd, true);
            if (obj == null || obj == DBNull.Value) return;
            var loi = obj.ToString().Split(new char[] { ';' });
            if (loi.Length < 2) return;
            var so_ngay = Sys.Data.TryToInt(loi[1]);

            _frmSearch.TxtSo_ngay.Value = so_ngay;
            // Defaults are dates from one year before today to today, report date today, the
            // user's own unit, the first report template, and no account or customer.
            var ma_dvcs = SysObj.UserInfo.Rows[0]["ma_dvcs"].ToString().Trim();
            var ngay_hien_tai = DateTime.Today;
            var ngay_hien_tai_1 = ngay_hien_tai.AddYears(-1);
            _frmSearch.cbMauBaoCao2.SelectedIndex = 0;
            _frmSearch.TxtNgay_ct1.Value = ngay_hien_tai_1;
            _frmSearch.TxtNgay_ct2.Value = ngay_hien_tai;
            _frmSearch.TxtNgay_ptt.Value = ngay_hien_tai;
            _frmSearch.txtMa_dvcs.Text = ma_dvcs;
            _frmSearch.txtTk.Text = "";
            _frmSearch.txtCustomer.Text = "";
            var tbInfo = new DataTable("tbInfo");
            tbInfo.Columns.Add("ngay_ct1", typeof(DateTime));
            tbInfo.Columns.Add("ngay_ct2", typeof(DateTime));
            tbInfo.Columns.Add("ngay_ptt", typeof(DateTime));
            tbInfo.Columns.Add("so_ngay");
            tbInfo.Columns.Add("Ma_nt0");
            tbInfo.Rows.Add(new object[] { ngay_hien_tai_1, DateTime.Today, DateTime.Today,so_ngay, M_MA_NT0 });
            DataSourceReport.Tables.Add(tbInfo);
            var condition = "1=1";
            // Only the user's unit is filtered, by exact match; an empty unit leaves 1=1.
            if (ma_dvcs != "") condition = "ma_dvcs = '" + ma_dvcs.Replace("'", "''") + "'";
            CallGridVouchers(true, _frmSearch.TxtNgay_ct1.Value, _frmSearch.TxtNgay_ct2.Value, _frmSearch.TxtNgay_ptt.Value, int.Parse(_frmSearch.TxtSo_ngay.Value.ToString()), condition,true);
        }
        public static void CallGridVouchers(bool isFirstLoad, object Ngay_ct1, object Ngay_ct2,object Ngay_ct_ptt, int So_ngay, string Condition,bool KindReport)
        {            
            try
            {
                // Column headings come from the form's TxtSo_ngay value, which every caller also
                // passes as So_ngay.
                KindStyleReport = KindReport ? 1 : 2;                
                var strbrowse = GetTableShow(KindStyleReport, 0, (int.Parse(_frmSearch.TxtSo_ngay.Value.ToString())));
                
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // The procedure name comes from the command row, the WHERE fragment travels as
                    // @Detail, and the seventh argument is an empty literal.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @cttt, @ngay_ct1,@ngay_ct2,@ngay_ct_ptt, @so_ngay, @Detail,'', @IsNv";
                    cmd.Parameters.Add("@cttt", SqlDbType.VarChar).Value = CommandInfo["parameter"].ToString();
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
                    cmd.Parameters.Add("@Ngay_ct_ptt", SqlDbType.SmallDateTime).Value = Ngay_ct_ptt;
                    cmd.Parameters.Add("@so_ngay", SqlDbType.Int).Value = So_ngay;
                    cmd.Parameters.Add("@Detail", SqlDbType.NVarChar).Value = Condition;
                    if (IsNv) cmd.Parameters.Add("@IsNv", SqlDbType.VarChar).Value = "1";
                    else cmd.Parameters.Add("@IsNv", SqlDbType.VarChar).Value = "0";
                    // The first result table is detached from its DataSet so it can join
                    // DataSourceReport, since a DataTable can belong to only one DataSet.
                    var ds = Sql.ExcuteReader(cmd);
                    tbDetail = ds.Tables[0];
                    ds.Tables.Remove(tbDetail);
                    tbDetail.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(tbDetail);
                    oBrowse = new FormBrowse(tbDetail.DefaultView,strbrowse);
                    // Preview uses the report file from the command row: SysFunc copies from the
                    // browse grid into tbDetail, the report sees only rows with tag = 1, and the
                    // filter is reset afterwards so the grid's view is restored.
                    oBrowse.F7 += delegate(object s, EventArgs e)
                                      {
                                          var rep = new ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport);
                                          SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
                                          DataSourceReport.Tables["tbDetail"].DefaultView.RowFilter = "tag = 1";
                                          rep.Preview(DataSourceReport);
                                          SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
                                      };
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;                    
                }
                else
                {
                    // Refresh path: @IsNv keeps its first value. The old tbDetail goes before the
                    // new one is added under the same name, and the field layout and sums are
                    // rebuilt because the headings change with the interval.
                    cmd.Parameters["@cttt"].Value = CommandInfo["parameter"].ToString();
                    cmd.Parameters["@ngay_ct1"].Value = Ngay_ct1;
                    cmd.Parameters["@ngay_ct2"].Value = Ngay_ct2;
                    cmd.Parameters["@Ngay_ct_ptt"].Value = Ngay_ct_ptt;
                    cmd.Parameters["@so_ngay"].Value = So_ngay;
                    cmd.Parameters["@Detail"].Value = Condition;
                    if (DataSourceReport.Tables["tbDetail"] != null) DataSourceReport.Tables.Remove("tbDetail");
                    var ds = Sql.ExcuteReader(cmd);
                    tbDetail = ds.Tables[0];
                    ds.Tables.Remove(tbDetail);
                    tbDetail.TableName = "tbDetail";
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    var fl = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, strbrowse, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, strbrowse);
                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                    DataSourceReport.Tables.Add(tbDetail);
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                // The report-date heading is stored in both languages as dd-MM-yyyy for the report
                // engine, and is also appended to the browse title.
                var dklocVn = "Ngày báo cáo: " + string.Format("{0:dd-MM-yyyy}", _frmSearch.TxtNgay_ptt.dValue);
                var dklocEn = "Report date: " + string.Format("{0:dd-MM-yyyy}", _frmSearch.TxtNgay_ptt.dValue);
                QuickReport.Properties.SetValue("Dkloc", dklocVn);
                QuickReport.Properties.SetValue("Dkloc2", dklocEn);              
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()) + SysFunc.Cat_Dau(M_LAN.Equals("V") ? ", ngay bao cao: " : ", report date: ") +  _frmSearch.TxtNgay_ptt.dValue.ToString("dd-MM-yyyy");
                // SetRowColorByTag is applied to the tag column with value 0.
                oBrowse.SetRowColorByTag("tag", "0");                
                // Only the first call opens the browse, modally; it blocks until the browse closes
                // and then closes the filter form. Refresh calls return to the already open
                // browse.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Arttbk3_2";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Reopens the hidden filter form; isFirstLoad false makes its OK refresh this browse.
            // Focus is set at background priority, after the form becomes visible, and the Closing
            // handler cancels closing and hides the form, so the shared instance stays usable.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke(new Action(() => _frmSearch.TxtNgay_ptt.Focus()), DispatcherPriority.Background);
            _frmSearch.Closing += (ss, ee) =>
            {
                ee.Cancel = true;                
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }
        
        
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            var strbrowse = GetTableShow(KindStyleReport, 1, (int.Parse(_frmSearch.TxtSo_ngay.Value.ToString())));
            if (oBrowse.DataGrid.ActiveRecord == null) return;
            try
            {
                var tbCustomerInfo = DataSourceReport.Tables[1];
                var drv = ((DataRecord)oBrowse.DataGrid.ActiveRecord).DataItem as DataRowView;
                DataTable tbArcd2Detail = null;
                var cmd = new SqlCommand("Exec [dbo].[Arcd2_Detail] @StartDate , @EndDate , @Condition ");
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.cmd.Parameters["@StartDate"].Value;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.cmd.Parameters["@EndDate"].Value;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = StartUp.cmd.Parameters["@Detail"].Value + " and ma_kh = '" + drv["ma_kh"].ToString().Replace("'", "''") + "' and tk = '" + drv["tk"].ToString().Replace("'", "''") + "'";
                tbArcd2Detail = Sql.ExcuteReader(cmd).Tables[0];
                var formBrowse = new FormBrowse(tbArcd2Detail.DefaultView,strbrowse);
                formBrowse.frmBrw.EscToClose = true;
                formBrowse.frmBrw.Title = "Chi tiết phát sinh công nợ của khách hàng " + drv["ma_kh"].ToString().Trim() + " - " + drv["ten_kh"].ToString().Trim();
                formBrowse.frmBrw.Title = SysFunc.Cat_Dau(formBrowse.frmBrw.Title);
                formBrowse.frmBrw.LanguageID = "Arttbk3_3";
                formBrowse.Show();
            }
            catch (Exception ex)
            {                
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Reruns with the form's current dates and interval but the condition saved at its last
        /// OK; the report kind is read again from cbMauBaoCao2.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindreport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1")) kindreport = false;
            CallGridVouchers(false, _frmSearch.TxtNgay_ct1.Value, _frmSearch.TxtNgay_ct2.Value, _frmSearch.TxtNgay_ptt.Value, int.Parse(_frmSearch.TxtSo_ngay.Value.ToString()), _frmSearch.condition,kindreport);
        }
        
        /// <summary>
        /// Builds the grid layout string from a format template in the command row: Vbrowse1/2 when
        /// M_LAN is V, Ebrowse1/2 otherwise. {0}-{3} become the day-range labels and the result is
        /// split on '|', part 0 for the main grid and part 1 for detail. A kind other than 1 or 2
        /// returns an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport, int KindDetail, int So_ngay)
        {
            string strbrowse = string.Empty;
            var value = SysObj.GetOption("M_LAN").ToString().ToUpper();            
            // Example: So_ngay 30 gives "30", "31 - 60", "61 - 90" and " > 90".
            string[] day = { So_ngay.ToString(), string.Format("{0} - {1}", So_ngay + 1, 2 * So_ngay), string.Format("{0} - {1}", 2 * So_ngay + 1, 3 * So_ngay), string.Format(" > {0}", 3 * So_ngay) };
            switch (value)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            var vbrowse1 = string.Format(CommandInfo["Vbrowse1"].ToString(),day[0], day[1], day[2], day[3]).Split(new char[] {'|'});
                            if (KindDetail == 0) strbrowse = vbrowse1[0];
                            else strbrowse = vbrowse1[1]; 
                            break;
                        case 2:
                            var vbrowse2 = string.Format(CommandInfo["Vbrowse2"].ToString(),day[0], day[1], day[2], day[3]).Split(new char[] { '|' });
                            if (KindDetail == 0) strbrowse = vbrowse2[0];
                            else strbrowse = vbrowse2[1]; 
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            var ebrowse1 = string.Format(CommandInfo["Ebrowse1"].ToString(),day[0], day[1], day[2], day[3]).Split(new char[] { '|' });
                            if (KindDetail == 0) strbrowse = ebrowse1[0];
                            else strbrowse = ebrowse1[1]; 
                            break;
                        case 2:
                            var ebrowse2 = string.Format(CommandInfo["Ebrowse2"].ToString(),day[0], day[1], day[2], day[3]).Split(new char[] { '|' });
                            if (KindDetail == 0) strbrowse = ebrowse2[0];
                            else strbrowse = ebrowse2[1]; 
                            break;
                    }
                    break;
            }
            return strbrowse;
        }
    }
}
