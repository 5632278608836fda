/*
 * Drives a report over a stored procedure. Run loads the command row for Menu_Id and shows FrmLoc
 * modally; the whole session runs inside that dialog. FrmLoc's OK fills the static input fields
 * and calls QueryData. The first call, CallGridVouchers, builds the SqlCommand, runs it and shows
 * the first result table in a FormBrowse. In the browse, Ctrl+R reruns the kept command, Ctrl+L
 * shows the hidden filter form again, and F5 opens DetailViewer on the second table, filtered to
 * the active row. These methods share state through static fields, so cmd and detail must exist
 * before any refresh.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using JalroTra;
using System.Windows.Controls;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.SMFormBrowse;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;
using System.Windows;
namespace COSXLSX.COKTSLKT
{
    class StartUp : StartupBase
    {
        #region Class member

        /// <summary>
        /// Kept after the first OK so the browse's Ctrl+L handler can show the same form again.
        /// </summary>
        public static FrmLoc _frmSearch;
        /// <summary>
        /// Stays false while the browse is open, and the Closing handler added in oBrowse_CTRL_L
        /// hides the form instead of closing it. It is set true just before the final Close so that
        /// close goes through.
        /// </summary>
        private static bool browseClosed;
        public static FormBrowse oBrowse;
        public static DataSet DataSource = new DataSet();

        //Gia tri nhap vao
        public static object Year = string.Empty;
        public static object Month = string.Empty;
        public static object tk = string.Empty;// Tai khoan
        public static object tk_du = string.Empty; //Tai khoan doi ung
        public static object Kieu = string.Empty;
        public static object Ma_dvcs = string.Empty;

        public static string Condition = string.Empty;
        public static DataRow CommandInfo;

        /// <summary>
        /// -1 until the first query, then 1 for a true report kind and 2 for false. oBrowse_CTRL_R
        /// maps it back to a bool.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string M_ma_nt0;
        public static DateTime M_NGAY_KY1;
        /// <summary>
        /// Built once in CallGridVouchers. The refresh path in QueryData only changes its parameter
        /// values.
        /// </summary>
        private static SqlCommand cmd;
        private static DetailViewer detail;

        #endregion

        #region Override methods

        public override void Run()
        {
            StartupBase.Namespace = "COSXLSX.COKTSLKT";
            try
            {
                // Menu_Id comes from the first command-line argument, or from a fixed default set
                // in App.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(2075, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "",
                                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    // The application shuts down only when it runs standalone. Inside the
                    // ZalnoVel host the process keeps running.
                    if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                        Application.Current.Shutdown();
                    return;
                }
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // The cast expects this system variable to hold a DateTime.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                _frmSearch = new FrmLoc();
                browseClosed = false;
                // The title uses bar when the language is "V", otherwise bar2, passed through
                // Cat_Dau.
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Blocks for the whole session, because FrmLoc's OK calls QueryData synchronously
                // and the browse is modal too.
                _frmSearch.ShowDialog();
                // Is ZalnoVel?
                if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                    Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        //hien thi man hinh tong hop thong tin dua tren cac dk chon
        public static void CallGridVouchers(bool KindReport)
        {
            try
            {
                detail = new DetailViewer();
                // Stores the report kind as 1 or 2 for the Ctrl+R refresh.
                KindStyleReport = (KindReport) == true ? 1 : 2;
                cmd = new SqlCommand();
                cmd.CommandText = CommandInfo["store_proc"].ToString();
                cmd.CommandType = CommandType.StoredProcedure;
                // Year and month are sent as decimals and kieu as an int. QueryData's refresh sets
                // these parameters again by the same names.
                cmd.Parameters.Add("@nam", SqlDbType.Decimal).Value = Year;
                cmd.Parameters.Add("@thang", SqlDbType.Decimal).Value = Month;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = tk_du;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
                cmd.Parameters.Add("@kieu", SqlDbType.Int).Value = Kieu;

                // The result must hold at least two tables: table 0 feeds this browse and table 1
                // feeds ShowDetail.
                detail.ds = SysObj.ExcuteReader(cmd);
                DataTable dtDetail = detail.ds.Tables[0].Copy(); dtDetail.TableName = "tbDetail";
                DataSource.Tables.Add(dtDetail);
                // The browse definition holds '|'-separated parts: part 0 is the main grid and
                // part 1 is the detail grid.
                detail._browse = (M_LAN == "V" ? CommandInfo["Vbrowse1"].ToString() : CommandInfo["Ebrowse1"].ToString()).Split('|');

                string _string = detail._browse[0];
                // When Kieu is "1", "ps_co" becomes "ps_co:IV"; otherwise "ps_no" becomes
                // "ps_no:IV". For example, with Kieu 2 a definition containing "ps_no" gets
                // "ps_no:IV".
                if (Kieu.ToString() == "1")
                    _string = _string.Replace("ps_co", "ps_co:IV");
                else
                    _string = _string.Replace("ps_no", "ps_no:IV");

                oBrowse = new FormBrowse(SysObj, dtDetail.DefaultView, _string);
                // Ctrl+R refreshes with the current inputs; Ctrl+L reopens the filter form.
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                // The grid is read-only.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // F5 opens the detail lines of the active row. The viewer's DataSet is replaced
                // on each refresh.
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(detail.ShowDetail);
                oBrowse.frmBrw.LanguageID = "COSXLSX.COKTSLKT_1";

                // After the browse closes, browseClosed is set true before the filter form is
                // closed, so the Closing handler lets that close happen.
                oBrowse.ShowDialog();
                if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                    Application.Current.Shutdown();
                browseClosed = true;
                _frmSearch.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        //ham mo man hinh dieu kien loc
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With this set to false, the next OK on the filter form refreshes the open browse
            // instead of building a new one.
            _frmSearch.isFirstLoad = false;
            SysFunc.GetControl(_frmSearch);
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.txtTk.IsFocus = true;

            // Focus is set again at Background priority so it takes effect after the dispatcher
            // has handled the form's pending higher-priority work.
            _frmSearch.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                _frmSearch.txtTk.IsFocus = true;
            }), DispatcherPriority.Background);

            // While the browse is open, a close request on the filter form is cancelled and the
            // form is hidden, so it stays available for the next Ctrl+L.
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                SysFunc.SetControl(_frmSearch);
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }


        /// <summary>
        /// Holds the latest result set and browse definitions for the F5 handler. QueryData's
        /// refresh replaces ds.
        /// </summary>
        private sealed class DetailViewer
        {
            public DataSet ds;
            public string[] _browse;

            public void ShowDetail(object s, EventArgs e)
            {
                //Tao ra man hinh hien thi ct chi tiet
                if (StartUp.oBrowse.ActiveRecord == null) return;

                // The copy keeps the row filter from changing the shared result set.
                DataTable _source = ds.Tables[1].Copy(); //Source Detail

                //Bo sung cho truong hop Xem chi tiet
                string tk_chitiet = StartUp.oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
                string so_lsx_chitiet = StartUp.oBrowse.ActiveRecord.Cells["so_lsx"].Value.ToString().Trim();
                string ma_bpht_chitiet = StartUp.oBrowse.ActiveRecord.Cells["ma_bpht"].Value.ToString().Trim();
                string ma_dvcs_chitiet = StartUp.oBrowse.ActiveRecord.Cells["ma_dvcs"].Value.ToString().Trim();
                string ma_sp_chitiet = StartUp.oBrowse.ActiveRecord.Cells["ma_sp"].Value.ToString().Trim();

                //Set Filter dataview
                DataView dtsource1 = _source.DefaultView;
                // Filters to rows that match the active row on five key columns. Each value has
                // its single quotes doubled, so A'1 becomes 'A''1' in the expression.
                dtsource1.RowFilter = string.Format("tk = '{0}' and so_lsx = '{1}' and ma_bpht = '{2}' and  ma_dvcs = '{3}' and ma_sp = '{4}'",
                    EscapeFilterValue(tk_chitiet), EscapeFilterValue(so_lsx_chitiet), EscapeFilterValue(ma_bpht_chitiet),
                    EscapeFilterValue(ma_dvcs_chitiet), EscapeFilterValue(ma_sp_chitiet));


                // Part 1 of the browse definition gets the same Kieu-based replacement as the main
                // grid.
                string _strReport = _browse[1];
                if (StartUp.Kieu.ToString() == "1")
                    _strReport = _strReport.Replace("ps_co", "ps_co:IV");
                else
                    _strReport = _strReport.Replace("ps_no", "ps_no:IV");

                // The browse is given the filtered DefaultView, so only matching detail rows
                // appear.
                FormBrowse ob = new FormBrowse(SysObj, _source.DefaultView, _strReport);
                ob.frmBrw.LanguageID = "COSXLSX.COKTSLKT_2";

                FrmBrowse frm = ob.frmBrw;
                // The title shows the account, year, period and unit code, in Vietnamese or
                // English depending on the language.
                frm.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ?
                         string.Format("Chi tiết tk: {0}, nam: {1}, ky: {2}, mã đvcs: {3}", tk_chitiet, StartUp.Year, StartUp.Month, ma_dvcs_chitiet)
                         : string.Format("Detail of account: {0}, year: {1}, month: {2}, unit code: {3}", tk_chitiet, StartUp.Year, StartUp.Month, ma_dvcs_chitiet));

                ob.ShowDialog();
            }

            private static string EscapeFilterValue(string value)
            {
                // Doubles each single quote so the value stays inside its quoted filter literal.
                return value.Replace("'", "''");
            }
        }


        //ham cap nhat nhung thay doi tren man hinh loc
        public static void QueryData(bool isFirstLoad, bool KindReport)
        {
            try
            {
                // The first load builds and shows the browse. Later calls reuse cmd, detail and
                // oBrowse, which only CallGridVouchers creates.
                if (isFirstLoad)
                {
                    CallGridVouchers(KindReport);
                }
                else
                {
                    cmd.Parameters["@nam"].Value = Year;
                    cmd.Parameters["@thang"].Value = Month;
                    cmd.Parameters["@tk"].Value = tk;
                    cmd.Parameters["@tk_du"].Value = tk_du;
                    cmd.Parameters["@ma_dvcs"].Value = Ma_dvcs;
                    cmd.Parameters["@kieu"].Value = Kieu;

                    var ds = SysObj.ExcuteReader(cmd);
                    // F5 must see the refreshed rows, so the detail viewer's data set is replaced.
                    detail.ds = ds;

                    DataTable dtDetail = ds.Tables[0].Copy(); dtDetail.TableName = "tbDetail";
                    // A fresh DataSet avoids adding a second table named tbDetail, which DataSet
                    // rejects.
                    DataSource = new DataSet();
                    DataSource.Tables.Add(dtDetail);
                   
                    // The browse definition is reread and given the same Kieu replacement as in
                    // CallGridVouchers.
                    string[] _browse = (M_LAN == "V" ? CommandInfo["Vbrowse1"].ToString() : CommandInfo["Ebrowse1"].ToString()).Split('|');

                    string _string = _browse[0];
                    if (Kieu.ToString() == "1")
                        _string = _string.Replace("ps_co", "ps_co:IV");
                    else
                        _string = _string.Replace("ps_no", "ps_no:IV");

                    // The field layout and sum fields are rebuilt from the definition and the new
                    // table. The old summary definitions are cleared before the totals are
                    // recalculated, so only the new totals show.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                   
                    FieldLayout fi = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, _string, dtDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fi);
                    
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, _string);
                    oBrowse.DataGrid.DataSource = dtDetail.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    // Sets an active record again after the data source is replaced.
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Refreshes with the stored report kind: 1 maps to true and anything else to false.
            QueryData(false, KindStyleReport == 1 ? true : false);
        }


        /// <summary>
        /// The sender must be a FormBrowse; its window is closed.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((sender as FormBrowse).frmBrw).Close();
        }
        #endregion
    }
}
