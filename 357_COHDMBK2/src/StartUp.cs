/*
 * Runs a master–detail voucher report. Run loads the menu's command row and opens the filter form.
 * QueryData, or CallGridVouchers directly, executes the command's stored procedure and shows its
 * first two result tables in a FormBrowse2 window. Static fields hold the state these calls share:
 * the command row, both forms, the reused SqlCommand and the report DataSet. Rows in the two
 * tables are linked by a computed key_map column and numbered in an stt column. F7 previews the
 * report, Ctrl+R re-runs the query with the filter form's current values, and Ctrl+L shows the
 * filter form again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using SmErrorLib;
using LorlaNor.SM.FormBrowse2;
using SmReport4;
using System.Data.SqlClient;

namespace COHDMBK2
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Rebuilt on every query to hold a copy of TbInfo plus tbMain and tbDetail; F7 hands it to
        /// the report preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();

        public static string SqlTableKey = "stt_rec";

        public static string SqlTableObjectName = "ten_kh";
        public static DataTable dtInfo;
        private static FormBrowse2 oBrowse;
        private static SqlCommand cmd1 = new SqlCommand();
        /// <summary>
        /// The first-load path replaces this with a command that has four named parameters; the
        /// later-load path of QueryData only resets their values, so it needs CallGridVouchers to
        /// have run first.
        /// </summary>
        private static SqlCommand cmd= new SqlCommand();
        /// <summary>
        /// Menu row whose columns bar, bar2, store_proc, VBrowse1/2, EBrowse1/2 and rep_file drive
        /// the title, query, grid layout and report file.
        /// </summary>
        private static DataRow CommandInfo = null;
        public static string TableName = "ct70";
        private static FormLoc _frmLoc;

        /// <summary>
        /// Every path ends in Environment.Exit(0), so the process stops when the filter dialog
        /// closes or an error is shown.
        /// </summary>
        public override void Run()
        {
            Namespace = "COHDMBK2";
            try
            { 
        
                 CommandInfo = SysFunc.GetCommandInfo(Menu_Id); 
                BrowseHelper.SetFieldVcno("so_ct;ma_hdm;ma_hd");
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                
                // With no command row the filter form never opens and the process exits at once.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();  
                    // The title comes from bar when M_LAN equals "V", otherwise from bar2.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()); 
                    _frmLoc.ShowDialog();
                }
        
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
            Environment.Exit(0);
        }
        
        /// <summary>
        /// Builds the command, loads both tables into a new DataSourceReport, adds keys and
        /// numbering, then opens the browse window modally and exits once it closes.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string filterDh, string filterPs, int KindReport)
        {
            string BrowseColumnWidths = "";
            string BrowseFieldVisibleList = "";
            string spName = CommandInfo["store_proc"].ToString();
             
            cmd = new SqlCommand();
            cmd.CommandText = "Exec " + spName + " @StartDate , @EndDate, @Condition, @FilterPs"; 
            // An empty date is sent as ""; any other value is cast to DateTime and sent as eight
            // digits in yyyyMMdd form.
            cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
            cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
            cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filterDh;
            cmd.Parameters.Add("@FilterPs", SqlDbType.NVarChar).Value = filterPs;
            // The procedure must return at least two tables: the first is the main list and the
            // second the detail lines.
            DataSet result = Sql.ExcuteReader(cmd);
            DataTable tbMain = result.Tables[0];
            DataTable tbDetail = result.Tables[1];
            // A DataTable can belong to only one DataSet, so both are detached from the result
            // before being added to DataSourceReport.
            result.Tables.Remove(tbDetail);
            result.Tables.Remove(tbMain);
            tbMain.TableName = "tbMain";
            tbDetail.TableName = "tbDetail";
            DataSourceReport = new DataSet();
            // dtInfo is copied for the same reason, so it stays free for the next query's DataSet.
            DataSourceReport.Tables.Add(dtInfo.Copy());
            DataSourceReport.Tables.Add(tbMain);
            DataSourceReport.Tables.Add(tbDetail);

            // When txtLoai_hien is "1", rows link on five columns; otherwise they link on ma_hdm
            // alone.
            if (_frmLoc.txtLoai_hien.Text.Trim() == "1")
                AddKeyMap(tbMain, tbDetail, "ma_hdm;ma_vt;ma_kho;ma_vv;ma_kh".Split(';'));
            else
            AddKeyMap(tbMain, tbDetail, "ma_hdm".Split(';'));
            // The sort is set before numbering, so stt follows the order shown in the grid.
            if ((_frmLoc.cbSort.Value).ToString().Trim() =="1")
                tbMain.DefaultView.Sort = "ngay_ct,so_ct,ma_kh,stt_rec0";
            else
                tbMain.DefaultView.Sort = "ma_kh,ngay_ct,so_ct,stt_rec0";

            // Main rows get 1..n across the whole view; detail rows restart at 1 within each
            // key_map.
            ResetStt(tbMain.DefaultView);
            ResetStt(tbDetail.DefaultView, "key_map");
            

            // The chosen column must contain at least one '|'; the text before it lays out the
            // main grid and the text after it lays out the detail grid.
            string[] ColName;
            if(DalnoLio.StartupBase.M_LAN.Equals("V"))
                ColName = CommandInfo[KindReport==0? "VBrowse1":"VBrowse2"].ToString().Trim().Split('|');
            else
                ColName = CommandInfo[KindReport == 0 ? "EBrowse1" : "EBrowse2"].ToString().Trim().Split('|');

            BrowseColumnWidths = ColName[0];
            BrowseFieldVisibleList = ColName[1];
            // key_map is the column FormBrowse2 gets for matching detail rows to the main row.
            oBrowse = new FormBrowse2(tbMain.DefaultView, tbDetail.DefaultView,
                BrowseColumnWidths, BrowseFieldVisibleList, "key_map");
            oBrowse.F7 += oBrowse_F7;
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.CTRL_L += oBrowse_CTRL_L;

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(StartupBase.
                    M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            oBrowse.frmBrw.LanguageID = Namespace + "Brw";
            oBrowse.ShowDialog(); 



            Environment.Exit(0);
        }

        /// <summary>
        /// Reopens the same filter form instance, so its earlier filter values are kept.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            // Closing is cancelled and the form is hidden, so it can be shown again later instead
            // of being disposed.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }


        /// <summary>
        /// On first load this delegates to CallGridVouchers; later loads refresh the open browse
        /// window in place. Any exception is passed to ErrorLog.CatchMessage instead of ending the
        /// process.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filterDh, string filterPs, int KindReport)
        {
            try
            {
                if (isFirstLoad)
                {
                    StartUp.CallGridVouchers(StartDate, EndDate, filterDh, filterPs, KindReport);
                }
                else
                {
                    string BrowseColumnWidths = "";
                    string BrowseFieldVisibleList = "";
                    // Reuses the parameters created by CallGridVouchers by name; they must already
                    // exist on cmd.
                    cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Condition"].Value = filterDh;
                    cmd.Parameters["@FilterPs"].Value = filterPs;
                    DataSourceReport = new DataSet();
                    DataSet result = Sql.ExcuteReader(cmd);
                    DataTable tbMain = result.Tables[0];
                    DataTable tbDetail = result.Tables[1];
                    result.Tables.Remove(tbDetail);
                    result.Tables.Remove(tbMain);
                    tbMain.TableName = "tbMain";
                    tbDetail.TableName = "tbDetail";
                    DataSourceReport = new DataSet();
                    DataSourceReport.Tables.Add(dtInfo.Copy());
                    DataSourceReport.Tables.Add(tbMain);
                    DataSourceReport.Tables.Add(tbDetail);

                    if (_frmLoc.txtLoai_hien.Text.Trim() == "1")
                        AddKeyMap(tbMain, tbDetail, "ma_hdm;ma_vt;ma_kho;ma_vv;ma_kh".Split(';'));
                    else
                        AddKeyMap(tbMain, tbDetail, "ma_hdm".Split(';'));
                    if ((_frmLoc.cbSort.Value).ToString().Trim() == "1")
                        tbMain.DefaultView.Sort = "ngay_ct,so_ct,ma_kh,stt_rec0";
                    else
                        tbMain.DefaultView.Sort = "ma_kh,ngay_ct,so_ct,stt_rec0";

                    ResetStt(tbMain.DefaultView);
                    ResetStt(tbDetail.DefaultView, "key_map");


                    string[] ColName;
                    if (DalnoLio.StartupBase.M_LAN.Equals("V"))
                        ColName = CommandInfo[KindReport == 0 ? "VBrowse1" : "VBrowse2"].ToString().Trim().Split('|');
                    else
                        ColName = CommandInfo[KindReport == 0 ? "EBrowse1" : "EBrowse2"].ToString().Trim().Split('|');

                    BrowseColumnWidths = ColName[0];
                    BrowseFieldVisibleList = ColName[1];
 
                    // The field layouts are rebuilt from the new tables because KindReport can
                    // pick a different column set than the one the window was opened with.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    var fl = SysFunc.CreateFieldLayout(oBrowse.frmBrw.oBrowse, BrowseColumnWidths, tbMain);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(oBrowse.frmBrw.oBrowse, BrowseColumnWidths);
                    // Gán nguồn dữ liệu
                    oBrowse.frmBrw.oBrowse.DataSource = tbMain.DefaultView;
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = tbMain.Rows.Count > 0;
                        
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    var fldetail = SysFunc.CreateFieldLayout(oBrowse.frmBrw.oBrowseCt, BrowseFieldVisibleList, tbDetail);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fldetail);
                    SysFunc.CreateSumFieldList(oBrowse.frmBrw.oBrowseCt, BrowseFieldVisibleList);
                    oBrowse.frmBrw.oBrowseCt.DataSource = tbDetail.DefaultView;

                    // Clearing and then setting the active record selects the first row of the new
                    // data, or none when it is empty.
                    oBrowse.frmBrw.oBrowse.ActiveRecord = null;
                    if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // KindReport is taken from the report-template combo box's selected index, so index 0
            // selects the Browse1 layouts.
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value,
                _frmLoc.GetFilterDh(), _frmLoc.GetFilterPs(), _frmLoc.cbMauBaoCao2.SelectedIndex);
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file named in rep_file is previewed from DataSourceReport after
            // SysFunc.DSCopyWithFilter has been given the main grid and the name tbPh.
            ReportManager oReport = new ReportManager(CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            oReport.Preview(DataSourceReport);
        }

        /// <summary>
        /// Both tables must contain every key column. Each value is trimmed and the values are
        /// joined with "~^"; for keys ma_hdm and ma_vt with " H1 " and "V2", key_map becomes
        /// "H1~^V2".
        /// </summary>
        private static void AddKeyMap(DataTable tbl1, DataTable tbl2, params string[] keys)
        {
            if (!tbl1.Columns.Contains("key_map")) tbl1.Columns.Add("key_map");
            foreach(DataRow r in tbl1.Rows)
                r["key_map"] = string.Join("~^", keys.Select(c => r[c].ToString().Trim()));
            if (!tbl2.Columns.Contains("key_map")) tbl2.Columns.Add("key_map");
            foreach (DataRow r in tbl2.Rows)
                r["key_map"] = string.Join("~^", keys.Select(c => r[c].ToString().Trim()));
        }
        /// <summary>
        /// Adds an int stt column if missing and numbers rows 1, 2, 3… in the view's current order.
        /// </summary>
        private static void ResetStt(DataView dv)
        {
            DataTable dt = dv.Table;
            if (!dt.Columns.Contains("stt")) dt.Columns.Add("stt", Type.GetType("System.Int32"));
            int stt = 1;
            foreach (DataRowView r in dv) r["stt"] = stt++;
        }
        /// <summary>
        /// Sorts the view by key for the pass, restarts at 1 whenever the key changes, then puts
        /// the previous sort back. For keys A, A, B the rows get 1, 2, 1.
        /// </summary>
        private static void ResetStt(DataView dv, string key)
        {
            DataTable dt = dv.Table;
            if (!dt.Columns.Contains("stt")) dt.Columns.Add("stt", Type.GetType("System.Int32"));
            string old_sort = dv.Sort;
            dv.Sort = key;
            // The first row gets 1 whether or not it matches this starting value, because stt also
            // starts at 1.
            string old_key = ".";
            int stt = 1;
            foreach (DataRowView r in dv)
            {
                if (old_key != $"{r[key]}")
                {
                    stt = 1;
                    old_key = $"{r[key]}";
                }
                r["stt"] = stt++;
            }
            dv.Sort = old_sort;
        }
    }

}
