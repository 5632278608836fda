/*
 * Loads a period-based tax listing from a stored procedure into a browse grid. Users can edit its
 * rows, which recomputes and saves the totals row, export through a separate dialog, and preview a
 * printed report. Run calls Show, which reads system options, builds the one-row info and filter
 * tables and opens a filter dialog bound to the filter row. If that dialog does not return true,
 * the process exits. CallGridGlthuebk3TT80 runs the query: a first load builds the command and the
 * browse form and blocks on it, while later loads reuse the command and rebuild the grid layout.
 * The browse key handlers all work on static state set by Show and the first load, so Show must
 * run before any load or handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using System.Data;
using JalroTra;
using static JalroTra.Sys;
using LorlaNor.SM.FormBrowse;
using SmReport;
using LorlaNor;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Threading;

namespace GLTHUETK1TT80TT
{
    /// <summary>
    /// All state is static, so the browse event handlers, which are static, can reach the command,
    /// tables and filter dialog created by the instance method Show.
    /// </summary>
    public class StartUp : JalroTra.StartupBase
    {
        //gia tri mac dinh:
        private static System.Data.DataSet dsGlthuetk1tt80;
        /// <summary>
        /// Command row for the menu id, read once in Show. Later code reads its store_proc, Title,
        /// Title2, Vbrowse1/2, Ebrowse1/2, Bar, Bar2 and rep_file columns.
        /// </summary>
        private static DataRow drCommandInfo;
        public static FormBrowse oBrowse;
        private static DataTable dtInfo;
        /// <summary>
        /// Single-row table with ky1, nam1, ky2, nam2 and mau_bc, bound to the filter dialog.
        /// CTRL_R reads the period back from row 0, so edits made in the dialog reach the reload
        /// through this row.
        /// </summary>
        private static DataTable dtFilter = new DataTable("Filter");
        public static string M_ma_nt0 = "VND";

        /// <summary>
        /// Table 0 of the latest query result and the source of the grid's DefaultView; F3, F5 and
        /// F7 all work on it.
        /// </summary>
        public static DataTable dtGlthuetk1tt80;
        /// <summary>
        /// Created on the first load and kept, so reloads and F5 only change parameter values on
        /// the same command.
        /// </summary>
        private static SqlCommand cmdQuery;
        private static String[] sFieldArrays;
        /// <summary>
        /// Period pair of the latest load. UpdateTax keys its UPDATE on Nam2 and Ky2, so saved rows
        /// belong to the end period. nLanbosung is written into the info row's bosunglan column and
        /// is not changed in this file.
        /// </summary>
        public static int Nam1, Ky1, Nam2, Ky2, nLanbosung=0;
        public static int M_ROUND = 0, M_ROUND_NT = 0;
        public static DateTime M_ngay_ct0;
        //master
        private static String M_MST = "";
        private static String M_DIA_CHI = "Liên hệ với Norlen để biết thêm chi tiết";
        private static String M_DIA_CHI2 = "Liên hệ với Norlen để biết thêm chi tiết";
        private static String M_TINH_THANH = "";
        private static String M_QUAN_HUYEN = "";
        private static String M_PHONE = "";
        private static String M_FAX = "";
        private static String M_EMAIL = "";
        public static String K_XML = "";
        //
        public static int kindStyleReport = -1;
        public static String M_VER_HTKK_NEW = "";
        public static string Ip_gia, Ip_gia_nt, Ip_tien, Ip_tien_nt, Ip_sl;
        /// <summary>
        /// One filter dialog instance is kept for the whole run; CTRL_L shows it again instead of
        /// creating a new one.
        /// </summary>
        public static Glthuetk1nALoc _glthuetk1nALoc;
        /// <summary>
        /// Becomes true only after the browse dialog returns. Until then, the Closing handler added
        /// in CTRL_L cancels closes of the filter dialog.
        /// </summary>
        private static bool browseClosed;

        public override void Run()
        {
            // The namespace is set before Show so that code running from Show sees this module's
            // namespace.
            JalroTra.StartupBase.Namespace = "GLTHUETK1TT80TT";
            Show(JalroTra.StartupBase.Menu_Id );
        }
        private int nmau_bc = 0;
        private void Show(String id)
        {
          
            // Options are read before the null check on the command row, so a missing command
            // still loads the option statics but then returns without any dialog.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj , id);
            M_ROUND = System.Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND"));
            M_ROUND_NT = System.Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
            M_ngay_ct0 = System.Convert.ToDateTime(JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
            M_ma_nt0 = (string)JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0");
            string m_ten_gd = JalroTra.StartupBase.SysObj.GetOption("M_TEN_GD").ToString();
            string m_ten_ktt = JalroTra.StartupBase.SysObj.GetOption("M_TEN_KTT").ToString();
            M_VER_HTKK_NEW = (string)JalroTra.StartupBase.SysObj.GetOption("M_VER_HTKK_NEW");
            M_MST = JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE").ToString();
            // The address comes from rows 5 and 6 of the registration table. If that table is
            // shorter or the read fails, the initial address strings stay and only a debug line is
            // written.
            try
            {
                DataTable dt = JalroTra.StartupBase.SysObj.GetRegInfo();
                M_DIA_CHI = dt.Rows[5]["content"].ToString();
                M_DIA_CHI2 = dt.Rows[6]["content"].ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            M_TINH_THANH = JalroTra.StartupBase.SysObj.GetOption("M_TINH_THANH").ToString();
            M_QUAN_HUYEN = JalroTra.StartupBase.SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = JalroTra.StartupBase.SysObj.GetOption("M_PHONE").ToString();
            M_FAX = JalroTra.StartupBase.SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = JalroTra.StartupBase.SysObj.GetOption("M_EMAIL").ToString();
            K_XML = JalroTra.StartupBase.SysObj.GetOption("K_XML").ToString();
            Ip_gia = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_GIA");
            Ip_gia_nt = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_GIA_NT");
            Ip_tien = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN");
            Ip_tien_nt = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT");
            Ip_sl = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_SL");
            // With no command info, Show returns before the info and filter tables exist. The load
            // and handlers need those tables, so nothing else should run.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;
            // Column order matters: CallGridGlthuebk3TT80 fills this table with positional
            // Rows.Add calls in exactly this order.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ctbd", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("bosunglan");
            dtInfo.Columns.Add("M_MST");
            dtInfo.Columns.Add("M_DIA_CHI");
            dtInfo.Columns.Add("M_DIA_CHI2");
            dtInfo.Columns.Add("M_TINH_THANH");
            dtInfo.Columns.Add("M_QUAN_HUYEN");
            dtInfo.Columns.Add("M_PHONE");
            dtInfo.Columns.Add("M_FAX");
            dtInfo.Columns.Add("M_EMAIL");

            // The filter table is recreated here, replacing the instance from the field
            // initializer, before the dialog binds to it.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("nam2", typeof(int));
            dtFilter.Columns.Add("mau_bc", typeof(int));
            // Periods default to the current month. M_THANG1 and M_THANG2 override that when not
            // empty, e.g. "3" gives period 3 of the current year.
            int nKy1 = 1, nKy2 = 1;
            DateTime dt1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime dt2 = dt1;
            try
            {
                object oKy1Value = JalroTra.StartupBase.SysObj.GetSysVar("M_THANG1");
                object oKy2Value = JalroTra.StartupBase.SysObj.GetSysVar("M_THANG2");
                // An empty system variable falls back to the current month. A conversion error or
                // an invalid month is logged by the catch, and the periods keep whatever was
                // assigned before the failure.
                nKy1 = (oKy1Value.ToString() == "") ? DateTime.Now.Month : System.Convert.ToInt16(oKy1Value);
                nKy2 = (oKy2Value.ToString() == "") ? DateTime.Now.Month : System.Convert.ToInt16(oKy2Value);
                dt1 = new DateTime(DateTime.Now.Year, nKy1, 1);
                dt2 = new DateTime(DateTime.Now.Year, nKy2, 1);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            // Positional values follow the column order ky1, nam1, ky2, nam2, mau_bc. Both years
            // are the current year, and the report form starts at 1.
            dtFilter.Rows.Add(nKy1, DateTime.Now.Year, nKy2, DateTime.Now.Year, 1);
            _glthuetk1nALoc = new Glthuetk1nALoc();
            browseClosed = false;
            _glthuetk1nALoc.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            // Binding to the table rather than a copy lets the dialog edit the same row that
            // CTRL_R reads later.
            _glthuetk1nALoc.DataContext = dtFilter;
            _glthuetk1nALoc.BindingSysObj = JalroTra.StartupBase.SysObj;
            _glthuetk1nALoc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (JalroTra.StartupBase.M_LAN != "V") _glthuetk1nALoc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            LorlaNor.SysFunc.LoadIcon(_glthuetk1nALoc);
            // ShowDialog here returns a plain bool; anything but true ends the process with exit
            // code 0.
            if (!_glthuetk1nALoc.ShowDialog())
            {
                //Terminate...
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Runs the query for the given period range and unit, then either builds and shows the
        /// browse form or refreshes the open one. Period values are stored in the statics first, so
        /// handlers that run later see this load's range.
        /// </summary>
        public static void CallGridGlthuebk3TT80(bool isFirstLoad, int Ky1, int Nam1, int Ky2, int Nam2, String strCondition, int kindReport, String Ma_dvcs)
        {
            kindStyleReport = kindReport;
            // The field list depends on both the current language and kindReport; see fieldShow.
            String sFieldList = fieldShow(kindStyleReport);
            StartUp.Nam1 = Nam1;
            StartUp.Ky1 = Ky1;
            StartUp.Nam2 = Nam2;
            StartUp.Ky2 = Ky2;

            #region IsFirstLoad
            if (isFirstLoad)
            {
                // The stored procedure name comes from the command row. All six parameters are
                // added once here, and the reload branch only sets their values.
                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
                cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
                cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
                cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
                cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
                // @Advance defaults to "1=1". A caller condition replaces it only when it is
                // non-empty and does not contain "1=1": "ma_kh='A'" is passed through, while "" or
                // "1=1 AND x" leaves "1=1".
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = "1=1";
                if (strCondition != null && strCondition.Length > 0 && strCondition.IndexOf("1=1") == -1)
                    cmdQuery.Parameters["@Advance"].Value = strCondition;
                // "*" is sent on every load. F5 sends a list of stt values in this parameter
                // instead, and the next load sets it back to "*".
                cmdQuery.Parameters.Add("@ReCall", SqlDbType.VarChar).Value = "*";
                dsGlthuetk1tt80 = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
                if (dsGlthuetk1tt80 == null || dsGlthuetk1tt80.Tables.Count == 0)
                {
                    // When there is no result, the application shuts down unless it runs inside a
                    // process named ZalnoVel. On a first load the method then returns with
                    // oBrowse still unset.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                    return;
                }

                dtGlthuetk1tt80 = dsGlthuetk1tt80.Tables[0];
                // The filter table is attached to the result set. A table can belong to only one
                // DataSet, which is why the reload branch clears the old set's tables before
                // attaching it again.
                dsGlthuetk1tt80.Tables.Add(dtFilter);
                // The info row holds the start of the first period and the end of the last, as
                // computed by NgayTC. These dates feed the printed report in F7.
                DateTime startDate = LorlaNor.NgayTC.StartOfPeriod(Nam1, Ky1);
                DateTime endDate = LorlaNor.NgayTC.EndOfPeriod(Nam2, Ky2);
                dtInfo.Rows.Clear();
                // Rows are cleared first so dtInfo always holds exactly one row. Values follow the
                // column order set up in Show.
                dtInfo.Rows.Add(startDate, endDate,
                                    JalroTra.StartupBase.SysObj.GetOption("M_TEN_GD").ToString(),
                                    JalroTra.StartupBase.SysObj.GetOption("M_TEN_KTT").ToString(),
                                    nLanbosung,
                                    M_MST,
                                    M_DIA_CHI,
                                    M_DIA_CHI2,
                                    M_TINH_THANH,
                                    M_QUAN_HUYEN,
                                    M_PHONE,
                                    M_FAX,
                                    M_EMAIL);




                // The browse form shows the table's DefaultView with the chosen field list. Its
                // F3, F4, F7, CTRL_R and CTRL_L events go to the static handlers below.
                oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, dtGlthuetk1tt80.DefaultView, sFieldList);
                oBrowse.F3 += oBrowse_F3;
                oBrowse.F4 += oBrowse_F4;
                oBrowse.F7 += oBrowse_F7;
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;
                oBrowse.DataGrid.Loaded += DataGrid_Loaded;

                // The toolbar changes run only when a tbReport toolbar is found. In that case the
                // detail button is hidden and an XML export button is added.
                object tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                System.Diagnostics.Debug.WriteLine(tbReport , "tbReport");
                if (tbReport !=null)
                {

                    ToolBar tb = tbReport as ToolBar;
                    ToolBarButton[] btn = tb.Items.Cast<ToolBarButton>().Where(x => x.Name == "btnDetail").ToArray();
                    if (btn.Length > 0) btn[0].Visibility = Visibility.Collapsed;
                    
                    // The new button calls exportXml_Click, which opens the same dialog as the F4
                    // key.
                    ToolBarButton btnF4 = new ToolBarButton();
                    btnF4.BorderBrush = Brushes.Transparent;
                    btnF4.Name = "btnF4";
                    btnF4.Text = "Xuất XML";
                    btnF4.ToolTip = "F4";
                    btnF4.ImagePath = @"Images\AddNew.png";
                    btnF4.Click += new RoutedEventHandler(exportXml_Click);
                    // The button is inserted at index 2, so index 3 is the item that was at index
                    // 2 before the insert, and that item is relabelled.
                    tb.Items.Insert(2, btnF4);
                    (tb.Items[3] as ToolBarButton).Text = "Tính";
                }
            }
            #endregion
            else
            {
                #region isNOTFirstLoad
                // Clearing removes dtFilter from the old result set so the next Tables.Add can
                // attach it to the new one without error.
                dsGlthuetk1tt80.Tables.Clear();
                cmdQuery.Parameters["@Period1"].Value = Ky1;
                cmdQuery.Parameters["@Year1"].Value = Nam1;
                cmdQuery.Parameters["@Period2"].Value = Ky2;
                cmdQuery.Parameters["@Year2"].Value = Nam2;
                cmdQuery.Parameters["@Ma_Dvcs"].Value = Ma_dvcs;
                cmdQuery.Parameters["@Advance"].Value = "1=1";
                if (strCondition != null && strCondition.Length > 0 && strCondition.IndexOf("1=1") == -1)
                    cmdQuery.Parameters["@Advance"].Value = strCondition;
                cmdQuery.Parameters["@ReCall"].Value = "*";
                dsGlthuetk1tt80 = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
                if (dsGlthuetk1tt80 == null || dsGlthuetk1tt80.Tables.Count == 0)
                {
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                    return;
                }

                dtGlthuetk1tt80 = dsGlthuetk1tt80.Tables[0];
                dsGlthuetk1tt80.Tables.Add(dtFilter);
                DateTime startDate = LorlaNor.NgayTC.StartOfPeriod(Nam1, Ky1);
                DateTime endDate = LorlaNor.NgayTC.EndOfPeriod(Nam2, Ky2);
                dtInfo.Rows.Clear();
                dtInfo.Rows.Add(startDate, endDate,
                                    JalroTra.StartupBase.SysObj.GetOption("M_TEN_GD").ToString(),
                                    JalroTra.StartupBase.SysObj.GetOption("M_TEN_KTT").ToString(),
                                    nLanbosung,
                                    M_MST,
                                    M_DIA_CHI,
                                    M_DIA_CHI2,
                                    M_TINH_THANH,
                                    M_QUAN_HUYEN,
                                    M_PHONE,
                                    M_FAX,
                                    M_EMAIL);
                
                // Summary definitions and field layouts are rebuilt from sFieldList, because a
                // different kindReport can change the column set.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.DataGrid.FieldLayouts.Clear();

               FieldLayout fl =  LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, sFieldList, dtGlthuetk1tt80);
               oBrowse.DataGrid.FieldLayouts.Add(fl);
               LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, sFieldList);

                // The grid gets the new table's view, and the active record is set again because
                // the old records are gone.
                oBrowse.frmBrw.oBrowse.DataSource = dtGlthuetk1tt80.DefaultView;
                oBrowse.SetActiveRecord();
                #endregion
            }
            // Only the first load shows the browse form. ShowDialog blocks until the user closes
            // it, and reloads run inside that call through CTRL_R.
            if (isFirstLoad)
            {
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
                if (JalroTra.StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
                oBrowse.frmBrw.LanguageID = "Glthuetk1TT80TTBrowse";
                oBrowse.ShowDialog();
                // browseClosed must be set before Close; otherwise the Closing handler would
                // cancel the close and only hide the filter dialog.
                browseClosed = true;
                _glthuetk1nALoc.Close();
            }
        }

        /// <summary>
        /// Shows the filter dialog again for a reload. While the browse is open, the Closing handler
        /// cancels the close and hides the dialog instead, so the same instance and its bound filter
        /// row stay usable.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            //Hien thi form loc
            _glthuetk1nALoc.isFirstLoad = false;
            // Setting Visibility brings back the hidden filter dialog; it is not shown as a new
            // dialog.
            _glthuetk1nALoc.Visibility = Visibility.Visible;
            // Focus is set at Background priority, so it runs after the dialog has become visible
            // and been laid out.
            _glthuetk1nALoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _glthuetk1nALoc.txtPeriod1.Focus();
            }), DispatcherPriority.Background);
            // While the browse is open, closing is turned into hiding, so the dialog and its bound
            // row survive for the next CTRL_L.
            _glthuetk1nALoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _glthuetk1nALoc.Visibility = Visibility.Hidden;
            };
            
        }

        /// <summary>
        /// Picks the field list for the grid. Language "V" uses the Vbrowse columns and any other
        /// language uses the Ebrowse columns, with kindReport 0 selecting the first and 1 the
        /// second. Other kind values assign nothing and leave the array from the previous call.
        /// </summary>
        public static String fieldShow(int kindReport)
        {
            switch (JalroTra.StartupBase.M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                            break;
                        case 1:
                            sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                            break;
                        
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                            break;
                        case 1:
                            sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                            break;
                    }
                    break;
            }
            // Only the text before the first "|" is returned. For "a:100;b:80|x" the result is
            // "a:100;b:80".
            return sFieldArrays[0];
        }

        
        /// <summary>
        /// Runs once per grid: it hooks RecordsInViewChanged and then detaches itself from Loaded,
        /// so later Loaded events add no further handlers.
        /// </summary>
        static void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                // Each time the records in view change, every top-level record is visited.
                // FromRecord returns a presenter only for records that have one, so the others are
                // skipped.
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        var recordPresenter = RecordPresenter.FromRecord(record);
                        if (recordPresenter != null && record.RecordType == RecordType.DataRecord  )
                        {
                            // The row with stt "6" is shown in bold. Other rows are set back to
                            // Normal explicitly, so a presenter made bold earlier does not stay
                            // bold.
                            if ((record.DataItem as DataRowView)["stt"].ToString().Equals("6"))
                            {
                                recordPresenter.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                recordPresenter.FontWeight = FontWeights.Normal;
                            }
                        }
                      
                    }
                   
                   
                }
            };
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }
        

        /// <summary>
        /// Commits any pending cell edit and the active record, then requeries only the rows whose
        /// tag column is true.
        /// </summary>
        private void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if(oBrowse.DataGrid.ActiveRecord!=null)(oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            int idxRecord = oBrowse.DataGrid.ActiveRecord.Index;
            // With no tagged rows there is nothing to recompute, so only the last record is
            // activated.
            var filtered = dtGlthuetk1tt80.Select("tag = true");
            if (!filtered.Any())
            {
                if(oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count-1];
                return;
            }
            string _stt = "";
            // The stt values are joined with a leading comma, which is then cut off: tagged rows 2
            // and 4 give ",2,4", then "2,4".
            foreach (var _row in filtered)
                _stt += "," + _row["stt"].ToString();
            _stt = _stt.Substring(1);
            System.Diagnostics.Debug.WriteLine(_stt);
            
            // The same command is reused with @ReCall set to the list. Period and unit values stay
            // as they were at the last load.
            cmdQuery.Parameters["@ReCall"].Value = _stt;
            System.Data.DataSet _ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
            if (dsGlthuetk1tt80 == null || _ds == null)
            {
                if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                return;
            }
            
            // On success the result replaces both statics and the grid source, and summaries are
            // rebuilt for the new view. A null result leaves the current data in place.
            dsGlthuetk1tt80 = _ds;
            dtGlthuetk1tt80 = dsGlthuetk1tt80.Tables[0];
            oBrowse.DataGrid.DataSource = dtGlthuetk1tt80.DefaultView;
            if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// Reloads using the period held in the filter row, the filter dialog's advanced condition
        /// and its trimmed unit code, keeping the current report kind.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            Ky1 = (int)dtFilter.Rows[0]["ky1"];
            Nam1 = (int)dtFilter.Rows[0]["nam1"];
            Ky2 = (int)dtFilter.Rows[0]["ky2"];
            Nam2 = (int)dtFilter.Rows[0]["nam2"];
            CallGridGlthuebk3TT80(false, Ky1, Nam1, Ky2, Nam2, _glthuetk1nALoc.AdvanceFilter, kindStyleReport, _glthuetk1nALoc.txtMaDVCS.Text.Trim());
        }

        /// <summary>
        /// The toolbar button goes through the F4 handler, so button and key open the same dialog.
        /// </summary>
        static void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }
        /// <summary>
        /// Opens the export dialog titled from Bar in Vietnamese or Bar2 otherwise. The dialog's
        /// result is not checked here.
        /// </summary>
        static void oBrowse_F4(object sender, EventArgs e)
        {
            {
                Glthuetk1nAF4 frm = new Glthuetk1nAF4();
                if (JalroTra.StartupBase.M_LAN == "V")
                    frm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
                else
                    frm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Edits the active row on a detached copy. On OK the copy is written back, the totals row
        /// is recomputed and both rows are saved with UpdateTax.
        /// </summary>
        static void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            DataRecord _dr = oBrowse.ActiveRecord;
            DataRow _row = (_dr.DataItem as DataRowView).Row;
            // The stt "6" row is the computed totals row and is never edited directly.
            if (_row["stt"].ToString().Trim() == "6") return;
            // Clone copies the schema only, so the dialog edits a one-row table; the grid row
            // changes only if the dialog returns true.
            DataTable dt = dtGlthuetk1tt80.Clone();
            dt.Rows.Add((_dr.DataItem as DataRowView).Row.ItemArray);
            Glthuetk1nAF3 frm = new Glthuetk1nAF3();
            if (JalroTra.StartupBase.M_LAN != "V")
            {
                frm.Title = "Edit";
                // For any language other than Vietnamese, the copy shows chi_tieu2 in chi_tieu. On
                // OK, the original chi_tieu is put back before the copy replaces the grid row and
                // is saved.
                dt.Rows[0]["chi_tieu"] = dt.Rows[0]["chi_tieu2"];
            }
            frm.DataContext = dt;
            // On cancel the grid row and database stay unchanged.
            if (!frm.ShowDialog()) return;
            if (JalroTra.StartupBase.M_LAN != "V")
                dt.Rows[0]["chi_tieu"] = _row["chi_tieu"];
            (_dr.DataItem as DataRowView).Row.ItemArray = dt.Rows[0].ItemArray;

            var dtv = oBrowse.DataGrid.DataSource as DataView;
            // Rows counted into the total exclude stt "1" and any row with a blank ma_nhs. For
            // example, rows 2 and 3 with ma_nhs set and ds 100 and 50 give a total ds of 150.
            var temp = dtv.Cast<DataRowView>().Where(x => x["stt"].ToString().Trim() != "1" && x["ma_nhs"].ToString().Trim() != "").ToArray();
            var chitieu21 = dtv.Cast<DataRowView>().Where(x => x["stt"].ToString().Trim() == "6").ToArray()[0];
            // Each total is the sum of the column's values read through TryToDec. The stt "6" row
            // is found with ToArray()[0], so the view must contain that row.
            chitieu21["ds"] = temp.Sum(x=> JalroTra.Sys.Data.TryToDec(x["ds"]) );
            chitieu21["ds_nt"] = temp.Sum(x => JalroTra.Sys.Data.TryToDec(x["ds_nt"]));
            chitieu21["thue"] = temp.Sum(x => JalroTra.Sys.Data.TryToDec(x["thue"]));
            chitieu21["thue_nt"] = temp.Sum(x => JalroTra.Sys.Data.TryToDec(x["thue_nt"]));
            // The edited row is saved first, then the totals row, each as a separate UPDATE.
            UpdateTax(dt.Rows[0]);
            UpdateTax(chitieu21.Row);

        }

        /// <summary>
        /// Writes one row's chi_tieu, ds, ds_nt, thue and thue_nt to Ctthuetk1tt80TT, keyed on
        /// Nam2, Ky2 and the row's stt.
        /// </summary>
        private static void UpdateTax(DataRow dataRow)
        {
            // The en-US culture is in effect while the values are converted and the command runs;
            // the previous culture is put back after the call returns.
            CultureInfo defaultCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            object pchiTieu = dataRow["chi_tieu"];
            object pdoanhSo = dataRow["ds"];
            object pdoanhSoNt = dataRow["ds_nt"];
            object pthue = dataRow["thue"];
            object pthueNt = dataRow["thue_nt"];
            object pstt = dataRow["stt"];
            // Null or DBNull amounts are sent as 0; chi_tieu goes through Convert.ToString, so a
            // DBNull becomes an empty string.
            if (pdoanhSo == null || pdoanhSo is System.DBNull)
                pdoanhSo = 0;
            if (pdoanhSoNt == null || pdoanhSoNt is System.DBNull)
                pdoanhSoNt = 0;
            if (pthue == null || pthue is System.DBNull)
                pthue = 0;
            if (pthueNt == null || pthueNt is System.DBNull)
                pthueNt = 0;
            // Values go in as parameters, so the text of chi_tieu is never built into the SQL.
            string sqlCmd = "UPDATE Ctthuetk1tt80TT SET chi_tieu = @chi_tieu, ds = @ds, ds_nt = @ds_nt, thue = @thue, thue_nt = @thue_nt WHERE nam = @nam AND ky = @ky AND stt = @stt";
            SqlCommand cmdUpdate = new SqlCommand(sqlCmd);
            cmdUpdate.Parameters.AddWithValue("@chi_tieu", Convert.ToString(pchiTieu));
            cmdUpdate.Parameters.AddWithValue("@ds", pdoanhSo);
            cmdUpdate.Parameters.AddWithValue("@ds_nt", pdoanhSoNt);
            cmdUpdate.Parameters.AddWithValue("@thue", pthue);
            cmdUpdate.Parameters.AddWithValue("@thue_nt", pthueNt);
            // The year and period come from the end of the last load, not from the row. Every edit
            // is stored against that end period.
            cmdUpdate.Parameters.AddWithValue("@nam", Nam2);
            cmdUpdate.Parameters.AddWithValue("@ky", Ky2);
            cmdUpdate.Parameters.AddWithValue("@stt", pstt);
            System.Diagnostics.Debug.WriteLine(sqlCmd);
            JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmdUpdate);
            System.Threading.Thread.CurrentThread.CurrentCulture = defaultCultureInfo;
        }

        /// <summary>
        /// Builds a two-table DataSet for the report file named in rep_file: a copy of the info row
        /// and one row of amounts gathered from the grid table.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
           
            ReportManager _report = new ReportManager(JalroTra.StartupBase.SysObj, drCommandInfo["rep_file"].ToString());
            DataSet ds = new DataSet();
            // A copy is added because the same dtInfo would otherwise still belong to the DataSet
            // of an earlier preview, and adding it to a second set fails.
            ds.Tables.Add(dtInfo.Copy());
            // Column names follow the numbering used by the chitieu variables: stt 1 fills 21; stt
            // 2 fills 22 and 23; stt 3 fills 24 and 25; stt 4 fills 26 and 27; stt 5 fills 28 and
            // 29.
            DataTable dt = new DataTable();
            dt.Columns.Add("21",typeof(decimal));
            dt.Columns.Add("21nt", typeof(decimal));
            dt.Columns.Add("22",typeof(decimal));
            dt.Columns.Add("22nt", typeof(decimal));
            dt.Columns.Add("23",typeof(decimal));
            dt.Columns.Add("23nt", typeof(decimal));
            dt.Columns.Add("24",typeof(decimal));
            dt.Columns.Add("24nt", typeof(decimal));
            dt.Columns.Add("25",typeof(decimal));
            dt.Columns.Add("25nt", typeof(decimal));
            dt.Columns.Add("26",typeof(decimal));
            dt.Columns.Add("26nt", typeof(decimal));
            dt.Columns.Add("27",typeof(decimal));
            dt.Columns.Add("27nt", typeof(decimal));
            dt.Columns.Add("28",typeof(decimal));
            dt.Columns.Add("28nt", typeof(decimal));
            dt.Columns.Add("29",typeof(decimal));
            dt.Columns.Add("29nt", typeof(decimal));

            decimal chitieu21 = 0, chitieu21nt = 0, chitieu22 = 0, chitieu22nt = 0,chitieu23 = 0, chitieu23nt = 0, chitieu24 = 0, chitieu24nt = 0,chitieu25 = 0, chitieu25nt = 0, chitieu26 = 0, chitieu26nt = 0,
                chitieu27 = 0, chitieu27nt = 0, chitieu28 = 0, chitieu28nt = 0, chitieu29 = 0, chitieu29nt=0;
            // Rows with other stt values, including the "6" totals row, are ignored. A missing stt
            // leaves its amounts at 0, and a repeated stt keeps the last row's values.
            foreach (DataRowView _row in dtGlthuetk1tt80.DefaultView)
            {
                if (_row["stt"].ToString().Trim().Equals("1"))
                {
                    chitieu21 = Convert.ToDecimal(_row["ds"]);
                    chitieu21nt = Convert.ToDecimal(_row["ds_nt"]);
                }
                else if (_row["stt"].ToString().Trim().Equals("2"))
                {
                    chitieu22 = Convert.ToDecimal(_row["ds"]);
                    chitieu22nt = Convert.ToDecimal(_row["ds_nt"]);
                    chitieu23 = Convert.ToDecimal(_row["thue"]);
                    chitieu23nt = Convert.ToDecimal(_row["thue_nt"]);
                }
                else if (_row["stt"].ToString().Trim().Equals("3"))
                {
                    chitieu24 = Convert.ToDecimal(_row["ds"]);
                    chitieu24nt = Convert.ToDecimal(_row["ds_nt"]);
                    chitieu25 = Convert.ToDecimal(_row["thue"]);
                    chitieu25nt= Convert.ToDecimal(_row["thue_nt"]);
                }
                else if (_row["stt"].ToString().Trim().Equals("4"))
                {
                    chitieu26= Convert.ToDecimal(_row["ds"]);
                    chitieu26nt = Convert.ToDecimal(_row["ds_nt"]);
                    chitieu27 = Convert.ToDecimal(_row["thue"]);
                    chitieu27nt = Convert.ToDecimal(_row["thue_nt"]);
                }
                else if (_row["stt"].ToString().Trim().Equals("5"))
                {
                    chitieu28 = Convert.ToDecimal(_row["ds"]);
                    chitieu28nt = Convert.ToDecimal(_row["ds_nt"]);
                    chitieu29 = Convert.ToDecimal(_row["thue"]);
                    chitieu29nt = Convert.ToDecimal(_row["thue_nt"]);
                }
            }
            // Values are added in the same order as the columns above, pairing each amount with
            // its nt value.
            dt.Rows.Add(chitieu21, chitieu21nt,chitieu22, chitieu22nt, chitieu23, chitieu23nt, chitieu24, chitieu24nt, chitieu25, chitieu25nt, chitieu26, chitieu26nt, chitieu27, chitieu27nt, chitieu28, chitieu28nt, chitieu29,chitieu29nt);
            ds.Tables.Add(dt);
            _report.Preview(ds);
        }
        #region =====converter=====
        /// <summary>
        /// Maps a text value to a bool: null, DBNull and "2" give false, and any other text gives
        /// true.
        /// </summary>
        [ValueConversion(typeof(string), typeof(bool))]
        class KindConvrter : IValueConverter
        {
            public object Convert(object value,  Type targetType, object parameter,  System.Globalization.CultureInfo culture)
            {
                // The value is trimmed first, so " 2 " also gives false.
                if (value == null || value is System.DBNull) return false;
                return value.ToString().Trim() != "2";
            }

            /// <summary>
            /// Converting back returns the value's text, e.g. true gives "True", and null or DBNull
            /// gives "0".
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null || value is System.DBNull) return "0";
                return value.ToString();
            }
        }
        #endregion
        /// <summary>
        /// These captions follow the current language: "V" gives the Vietnamese text and anything
        /// else the English one.
        /// </summary>
        public static String FcCaption
        {
            get { return JalroTra.StartupBase.M_LAN == "V" ? "Ngoại tệ" : "Fc"; }
        }
        public static String ReportTypeCaption
        {
            // The home currency code read in Show is embedded, e.g. "VND" gives "Report form
            // VND/Fc" in English.
            get { return JalroTra.StartupBase.M_LAN == "V" ? "Mẫu " + M_ma_nt0 + "/Ngoại tệ" : "Report form " + M_ma_nt0 + "/Fc"; }
        }
        public static String Bu_tru0
        {
            get { return JalroTra.StartupBase.M_LAN == "V" ? "Không" : "No"; }
        }
        public static String Bu_tru1
        {
            get { return JalroTra.StartupBase.M_LAN == "V" ? "Có" : "Yes"; }
        }
        /// <summary>
        /// Checks that each field named in a ";"-separated list exists in the table. A missing
        /// column only writes a debug line; nothing is thrown or returned.
        /// </summary>
        public static void Verify(DataTable data, String fieldList)
        {
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;
            DataColumnCollection cols = data.Columns;
            // Each entry's name is the text before its first ":". For "ma_nhs:100;xyz:50", ma_nhs
            // and xyz are checked.
            String[] sArrays = (String[])fieldList.Split(";".ToCharArray());
            String[] tempArr;
            foreach (String sField in sArrays)
            {
                tempArr = (String[])sField.Split(":".ToCharArray());
                // Empty or null inputs return early above, so this only runs when both the table
                // and the list have content.
                if (!cols.Contains(tempArr[0])) System.Diagnostics.Debug.WriteLine(String.Format("Column {0} is invalid.", tempArr[0]));
            }
        }
    }
}
