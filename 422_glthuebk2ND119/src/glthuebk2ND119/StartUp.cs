/*
 * Runs a tax-listing report. Run reads system options, builds the one-row tbInfo table and shows
 * the parameter form FrmGLTHUEBK2A. CallGridGLTHUEBK2A with isFirstLoad true runs the menu
 * command's stored procedure, keeps the first result as tbDetail in the shared dsReport (its grid
 * view filtered to thong_tu containing 119) and opens a FormBrowse grid with key handlers and
 * extra toolbar buttons. The handlers share static state (cmd, dsReport, oBrowse, tb, cur_MA_DVCS,
 * ivoice) to refresh, sort and renumber, preview with totals, export to an Excel template, open
 * the XML form and launch an online invoice lookup. The first load must come first, because it
 * creates cmd's parameters and tbDetail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using JalroTra;
using LorlaNor;
using System.IO;
using Microsoft.Win32;
using Infragistics.Misc;
using Infragistics.Excel;
using System.Diagnostics;
using LorlaNor.SM.FormBrowse;
using SmReport;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using FA11Einvoice;

namespace glthuebk2ND119
{
    /// <summary>
    /// All state is static, so the handlers attached to the grid, toolbar and parameter form all
    /// work on the same data set, command, grid and forms.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Table order matters: tbInfo is index 0 and tbDetail index 1 after each load, and
        /// oBrowse_F7 reads Tables[1] as the detail. F7 then appends the tbtong and masothue tables
        /// after them.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Stays -1 until the first load. It then picks the browse column list in fieldShow (0 or
        /// 1) and is passed to ReportManager as the report style.
        /// </summary>
        public static int kindStyleReport  = -1; 
        public static string  tableList  ="V_GLTHUEBK2TT28";
        /// <summary>
        /// Holds one header row with StartDate, EndDate, M_MA_THUE and M_MA_NT0. oBrowse_F7 reads
        /// M_MA_THUE from Rows[0] to build the masothue table.
        /// </summary>
        public static DataTable dtInfo;
        public static FormBrowse oBrowse;
        public static FrmGLTHUEBK2A _frmGLTHUEBK2A;
        /// <summary>
        /// Menu row from SysFunc.GetCommandInfo. This code reads bar/bar2 for the title, store_proc
        /// for the query, rep_file for the preview and Vbrowse1/2 or Ebrowse1/2 for the grid
        /// columns.
        /// </summary>
        public static DataRow commandInfo;
        public static string M_ma_nt0;
        /// <summary>
        /// M_ngay_ct0 comes from the M_NGAY_KY1 system variable. ngay_ct1 and ngay_ct2 take the
        /// dates passed to the first load.
        /// </summary>
        public static DateTime M_ngay_ct0, ngay_ct1, ngay_ct2;
        /// <summary>
        /// One command is shared by every load. The first load adds its four parameters, and
        /// refreshes only change their values, so a refresh before the first load would find no
        /// parameters to set.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Filled from the active grid row and read by btnSearch_click. It is created once here and
        /// is never null.
        /// </summary>
        private static inforInvoice ivoice = new inforInvoice();
        public static string K_XML = "";
        private static string title = "";
        /// <summary>
        /// The toolbar found under tbReport. Buttons are inserted at item indexes 2, 3 and 5, and
        /// DataGrid_RecordActivated finds the search button by index 5. It stays null when tbReport
        /// is not found.
        /// </summary>
        static ToolBar tb;
        public static string M_IP_TIEN_NT, M_IP_TIEN;
        /// <summary>
        /// Unit code of the active row. LoadEinvInfo passes it to the stored procedure, and
        /// DataGrid_RecordActivated compares it with EInfo.Unit to avoid reloading account settings
        /// for the same unit.
        /// </summary>
        private static string cur_MA_DVCS = "";
        /// <summary>
        /// Reads options and shows the parameter form modally. Whether the form closes normally or
        /// an exception is logged, the method ends the whole process.
        /// </summary>
        public override void Run()
        {

            Namespace = "glthuebk2ND119";
            try
            {
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                dtInfo = new DataTable();
                dtInfo.TableName = "tbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Columns.Add("M_MA_THUE", typeof(string));
                dtInfo.Columns.Add("M_MA_NT0", typeof(string));
                // Seeds the single row with default dates and empty strings, so the Rows[0] read
                // in oBrowse_F7 always finds a row.
                dtInfo.Rows.Add(new object[] { new DateTime(), new DateTime(), "", "" });
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                K_XML = SysObj.GetOption("K_XML").ToString();

                // When no command row is found, no form is shown and the process exits at once.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    // A language of V takes the bar column and any other takes bar2. Cat_Dau is
                    // applied to either one.
                    if (M_LAN == "V")
                        
                        title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    else
                        
                        title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString() );
                    _frmGLTHUEBK2A = new FrmGLTHUEBK2A();
                    _frmGLTHUEBK2A.Title = title;
                    // Blocks until the form closes. CallGridGLTHUEBK2A calls Close on this form
                    // once the browse grid is closed.
                    _frmGLTHUEBK2A.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                // Any exception from option reading or the form is only logged, and control still
                // reaches the exit below.
                ErrorLog.CatchMessage(ex);
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// With isFirstLoad true it builds the command, data set, grid and buttons and shows the
        /// grid modally. With false it reruns the same command with new values and rebinds the open
        /// grid. Dates go to the procedure as yyyyMMdd text: four-digit year, two-digit month and
        /// day, no separators.
        /// </summary>
        public static void CallGridGLTHUEBK2A(bool isFirstLoad, object StartDate, object EndDate, int Nhom_ct, string strCondition, int kindReport)
        {
            DataSet ds;
            if (isFirstLoad)
            {
                ngay_ct1 = Convert.ToDateTime(StartDate);
                ngay_ct2 = Convert.ToDateTime(EndDate);
                // Only the procedure name is joined into the text. All four values travel as
                // parameters.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @Nhom_ct, @Condition";
                cmd.Parameters.Clear();
                // StartDate must not be null. If its string form is empty it is sent as an empty
                // string, otherwise it must be a DateTime or the cast throws. The same rule
                // applies to EndDate below.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                cmd.Parameters.Add("@Nhom_ct", SqlDbType.Int).Value = Nhom_ct;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                ds = JalroTra.Sql.ExcuteReader(cmd);
                // The first result table is detached because a DataTable can belong to only one
                // DataSet, and it is added to dsReport next.
                DataTable dt1 = ds.Tables[0];
                ds.Tables.Remove(dt1);
                dt1.TableName = "tbDetail";
                // Clearing and re-adding keeps tbInfo at index 0 and tbDetail at index 1, which
                // oBrowse_F7 depends on.
                dsReport.Tables.Clear();
                dsReport.Tables.Add(dtInfo);
                dsReport.Tables.Add(dt1);
                kindStyleReport = kindReport;
                // The filter hides rows only in the view. The table keeps every row, so oBrowse_F7
                // applies the same condition again with Select.
                dt1.DefaultView.RowFilter = "thong_tu LIKE '%119%'";
                // fieldShow returns an empty column list when kindReport is neither 0 nor 1.
                oBrowse = new FormBrowse(SysObj, dt1.DefaultView, fieldShow(kindStyleReport));
                // F7 previews, Ctrl+R refreshes, Ctrl+L reopens the parameter form, F4 opens the
                // XML form, F5 exports Excel and F11 sorts.
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);
                // This handler hides columns once the layout exists and then removes itself, so it
                // runs for the first layout only.
                oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = title;
                oBrowse.SetRowColorByTag2("bold", "1");
                Object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");

                // The toolbar must contain btnDetail, otherwise the next line throws. This report
                // hides it.
                Button btnDetail = oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button;
                btnDetail.Visibility = Visibility.Collapsed;
                // The extra buttons are added only when tbReport exists. Without it tb stays null
                // and the search-button logic in DataGrid_RecordActivated is skipped.
                if (obj != null)
                {
                    tb = obj as ToolBar;
                    ToolBarButton btnXML = new ToolBarButton();
                    btnXML.Name = "btnF4";
                    btnXML.Text = "Xuất XML";
                    btnXML.ToolTip = "F4";
                    btnXML.ImagePath = "Images\\" + "Export.png";
                    btnXML.BorderBrush = Brushes.Transparent;
                    btnXML.Click += new RoutedEventHandler(btnXuatXML_Click);
                    // Each Insert position counts items already inserted, so XML ends at 2, HTKK
                    // at 3 and the search button at 5, the index DataGrid_RecordActivated reads.
                    tb.Items.Insert(2, btnXML);


                    ToolBarButton btnHTKK = new ToolBarButton();
                    btnHTKK.Name = "btnF5";
                    btnHTKK.Text = "Excel HTKK";
                    btnHTKK.ToolTip = "F5";
                    btnHTKK.ImagePath = "Images\\" + "Export.png";
                    btnHTKK.BorderBrush = Brushes.Transparent;
                    btnHTKK.Click += new RoutedEventHandler(btHTKK_Click);
                    tb.Items.Insert(3, btnHTKK);
                    ToolBarButton btnSapXep = tb.FindName("btnOption") as ToolBarButton;
                    btnSapXep.Text = "Sắp xếp";
                    ToolBarButton btnSearch = new ToolBarButton();
                    btnSearch.Name = "btnSearch";
                    btnSearch.ImagePath = "Images\\Template.png";
                    if (M_LAN.Equals("V"))
                        btnSearch.Text = "Tra cứu hđ";
                    else
                        btnSearch.Text = "Search invoice";

                    btnSearch.BorderBrush = null;
                    btnSearch.Click += new RoutedEventHandler(btnSearch_click);
                    tb.Items.Insert(5, btnSearch);
                }
            }
            else
            {
                // Refresh path: the parameters made on the first load are reused, and only their
                // values change.
                cmd.Parameters["@StartDate"].Value = (string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate));
                cmd.Parameters["@EndDate"].Value = (string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate));
                cmd.Parameters["@Nhom_ct"].Value = Nhom_ct;
                cmd.Parameters["@Condition"].Value = strCondition;

                // More than two tables means oBrowse_F7 added tbtong and masothue. They are
                // dropped so the next preview can add fresh ones.
                if (dsReport.Tables.Count > 2)
                {
                    dsReport.Tables.Remove("tbTong");
                    dsReport.Tables.Remove("masothue");
                }
                // The old detail is removed first because a DataSet cannot hold two tables with
                // the same name.
                if (dsReport.Tables.Contains("tbDetail"))
                    dsReport.Tables.Remove("tbDetail");
                ds = JalroTra.Sql.ExcuteReader(cmd);
                DataTable dt1 = ds.Tables[0];
                ds.Tables.Remove(dt1);
                dt1.TableName = "tbDetail";
                dt1.DefaultView.RowFilter = "thong_tu LIKE '%119%'";
                // The grid is rebound to the new view. The old summary definitions are cleared so
                // UpdateSumaryFields builds them again for the new rows.
                oBrowse.frmBrw.oBrowse.DataSource = dt1.DefaultView;
                dsReport.Tables.Add(dt1);
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

            // The language ID and RecordActivated handler are set before the modal show, and the
            // parameter form is closed after the grid is closed.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "glthuebk2TT28Browse";
                oBrowse.DataGrid.RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(DataGrid_RecordActivated);
                oBrowse.ShowDialog();
                _frmGLTHUEBK2A.Close();
            }
        }

         /// <summary>
         /// Caches the selected row's unit and invoice keys for the online lookup. Search is
         /// enabled only when tinh_trang_hddt is not "0" and the row unit's EInfo.Partner is 0 or 4.
         /// </summary>
         static void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // Group, summary and other non-data records are ignored, so the cached keys and button
            // state keep their last values.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            DataRow dt = (((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row);
            cur_MA_DVCS = dt["ma_dvcs"].ToString();
            string tinhTrangHD = dt["tinh_trang_hddt"].ToString();
            // Values are trimmed because btnSearch_click checks stt_rec and ten_cty for emptiness
            // and uses stt_rec as the dmisk key.
            ivoice.stt_rec = dt["stt_rec"].ToString().Trim();
            ivoice.ma_hddt = dt["ma_hddt"].ToString().Trim();
            ivoice.ten_cty = LorlaNor.SysFunc.Cat_Dau(dt["ma_kh"].ToString()).Trim();
            
       
            if (tb != null)
            {
                Button btnSearch = tb.Items[5] as Button;
                if (btnSearch != null)
                {
                    if (tinhTrangHD != "0")
                    {
                        // Settings are reloaded without a message only when the cached unit
                        // differs. If the unit has no account row, EInfo.Unit is left unchanged,
                        // the next test fails and the button stays disabled.
                        if (EInfo.Unit != cur_MA_DVCS)
                            LoadEinvInfo(false);
                        // Example: a row of unit A with tinh_trang_hddt 1 enables search only when
                        // A's settings loaded and Partner is 0 or 4. A tinh_trang_hddt of 0 always
                        // disables it.
                        if (EInfo.Unit == cur_MA_DVCS && (EInfo.Partner==0 || EInfo.Partner ==4))
                        btnSearch.IsEnabled = true;
                        else
                        btnSearch.IsEnabled = false;
                    }
                    else
                        btnSearch.IsEnabled =false;
                }
            }
        }

        /// <summary>
        /// Shows the parameter form again in refresh mode. Focus is set at Background priority so
        /// it applies after the form is laid out.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmGLTHUEBK2A.isFirstLoad = false;
            _frmGLTHUEBK2A.Visibility = Visibility.Visible;
            _frmGLTHUEBK2A.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmGLTHUEBK2A.txtYear2.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background, null);

            // Closing the form is cancelled and the form only hides, so it can be shown again by
            // the next Ctrl+L.
            _frmGLTHUEBK2A.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                _frmGLTHUEBK2A.Visibility = Visibility.Hidden;

            });
        }

        /// <summary>
        /// Runs at Background priority so the fields exist when it runs. M_DC_THUE_CK 2 or 3 keeps
        /// ten_vt, and 1 or 3 keeps dia_chi. So 1 hides ten_vt, 3 keeps both, and any other value
        /// hides both. A hidden field also gets zero width.
        /// </summary>
        private static void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            var grd = sender as XamDataGrid;
            
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                string M_DC_THUE_CK = SysObj.GetOption("M_DC_THUE_CK").ToString();
                if (!(M_DC_THUE_CK == "2" || M_DC_THUE_CK == "3"))
                {
                    if (grd.FieldLayouts[0].Fields.Any(x => x.Name == "ten_vt"))
                    {
                        grd.FieldLayouts[0].Fields["ten_vt"].Visibility = Visibility.Hidden;
                        grd.FieldLayouts[0].Fields["ten_vt"].Width = new FieldLength(0);
                    } 
                }
                if (!(M_DC_THUE_CK == "1" || M_DC_THUE_CK == "3"))
                {
                    if (grd.FieldLayouts[0].Fields.Any(x => x.Name == "dia_chi"))
                    {
                        grd.FieldLayouts[0].Fields["dia_chi"].Visibility = Visibility.Hidden;
                        grd.FieldLayouts[0].Fields["dia_chi"].Width = new FieldLength(0);
                    } 
                }  
             }), System.Windows.Threading.DispatcherPriority.Background, null);
            // Removing a newly created delegate works because delegates compare by target and
            // method, so this unsubscribes the same handler added at first load.
            oBrowse.DataGrid.FieldLayoutInitialized -= new EventHandler<Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
        }

        static void oBrowse_F11(object sender, EventArgs e)
        {
            SapXep();
        }
        /// <summary>
        /// Sorts by ma_nh and then by the choice in the order form: 1 adds so_ct0, 2 adds ngay_ct0
        /// and so_ct0, and anything else keeps ma_nh only. Nothing changes if the form is not
        /// confirmed.
        /// </summary>
        private static void SapXep()
        {
            DataView dtb = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            FrmGLTHueBK2AOrder frmMaster = new FrmGLTHueBK2AOrder();
            frmMaster.ShowDialog();
            if (frmMaster.isOk == true)
            {
               
                string sort = @"ma_nh";
                switch (frmMaster.txtOrder.Text)
               
                {
                    case "1" :
                        sort += ",so_ct0";
                        break;
                    case "2" :
                        sort += ",ngay_ct0,so_ct0";
                        break;
                }
                dtb.Sort = sort;
                // The same sort is set on tbDetail's default view, which FilteData, XuatExcelHTKK
                // and the F7 preview copy read their order from.
                dsReport.Tables["tbDetail"].DefaultView.Sort = sort;
                string nhomct = "";
                int stt = 1;
                // Renumbers stt within each ma_nh group of the grid view. Rows with a blank stt
                // are skipped and do not start a group. Example: ma_nh 1, 1, 2 become stt 1, 2, 1.
                for (int i = 0; i < dtb.Count; i++)
                {
                    if (!string.IsNullOrEmpty(dtb[i]["stt"].ToString().Trim()))
                    {
                        if (!dtb[i]["ma_nh"].ToString().Equals(nhomct))
                        {
                            stt = 1;
                            nhomct = dtb[i]["ma_nh"].ToString();
                            dtb[i]["stt"] = stt.ToString();
                        }
                        else
                        {
                            stt = stt + 1;
                            dtb[i]["stt"] = stt.ToString();
                        }
                    }
                }
                stt = 0;
                int num=-1;
                // Renumbers tbDetail's view in numeric runs. A row whose stt is not an integer
                // resets the count. Example: numeric, numeric, blank, numeric gives 1, 2, blank,
                // 1.
                for (int i = 0; i < dsReport.Tables["tbDetail"].DefaultView.Count; i++)
                {
                    if (int.TryParse(dsReport.Tables["tbDetail"].DefaultView[i]["stt"].ToString(), out num))
                    {
                        stt = stt + 1;
                        dsReport.Tables["tbDetail"].DefaultView[i]["stt"] = stt.ToString();
                    }
                    else
                    {
                        stt = 0;
                    }
                }
            }
        }

        static void btHTKK_Click(object sender, RoutedEventArgs e)
        {
            XuatExcelHTKK();
        }
        /// <summary>
        /// Reloads account settings with a message, then needs both stt_rec and ten_cty. The
        /// M_LINK_TRACUUHD value is the base URL, and the row's keysearch from dmisk is appended as
        /// ?c=key. With no dmisk row or an empty key nothing opens.
        /// </summary>
        static void btnSearch_click(object sender, EventArgs e)
        {

            LoadEinvInfo();
            if (ivoice == null) return;
            if (string.IsNullOrEmpty(ivoice.stt_rec) || string.IsNullOrEmpty(ivoice.ten_cty)) return;

            string url = "";
            url = SysObj.ExcuteScalar(new SqlCommand("SELECT value FROM sysvar WHERE name = 'M_LINK_TRACUUHD'")).ToString();
            SqlCommand cm = new SqlCommand("SELECT * FROM dmisk WHERE stt_rec = @stt_rec");
            cm.Parameters.Add("@stt_rec", SqlDbType.Char).Value = ivoice.stt_rec;
            DataTable dtKey = JalroTra.Sql.ExcuteReader(cm).Tables[0];
            if (dtKey.Rows.Count > 0)
            {
                string key = dtKey.Rows[0]["keysearch"].ToString().Trim();
                
                if (!string.IsNullOrEmpty(key))
                    System.Diagnostics.Process.Start(string.Format("{0}?c={1}", url, key));
                
            }
        }
        /// <summary>
        /// Loads e-invoice account settings for the unit of the selected row into EInfo. The
        /// message is shown, if asked, when the unit has no account row.
        /// </summary>
        static void LoadEinvInfo(bool showMessage = true)
        {
            DataSet dsEInfo = new DataSet();
            SqlCommand cm = new SqlCommand();
            // The unit code is passed as a parameter to the inforConnectService procedure, and
            // only its first result table is checked.
            cm.CommandText = "EXEC inforConnectService @ma_dvcs";
            cm.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = cur_MA_DVCS;
                dsEInfo = JalroTra.Sql.ExcuteReader(cm);

                // With no account row the method returns before touching EInfo, so EInfo.Unit
                // keeps the previous unit.
                if (dsEInfo.Tables[0].Rows.Count == 0)
                {
                    if (showMessage) ExMessageBox.Show(3011, SysObj, "Đơn vị [" + cur_MA_DVCS + "] " + "chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

            EInfo.urlFastService = SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
            EInfo.proxyServer = SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
            // Recording the unit lets DataGrid_RecordActivated skip the reload for later rows of
            // the same unit.
            EInfo.Unit = cur_MA_DVCS;

              EInfo.Load(dsEInfo);
            
           
        }


        /// <summary>
        /// Builds the table that XuatExcelHTKK copies by position: sheet cells 1 to 11 take columns
        /// 0 to 10, stt through ghi_chu. ma_nh and ten_nh come last and drive grouping.
        /// </summary>
        public static DataTable FilteData()
        {
       
            DataTable dt = new DataTable();
            dt.Columns.Add("stt", typeof(int));
            dt.Columns.Add("kh_mau_hd", typeof(string));
            dt.Columns.Add("so_seri", typeof(string));
            dt.Columns.Add("so_ct", typeof(string));
            dt.Columns.Add("ngay_lct", typeof(string));
            dt.Columns.Add("ten_kh", typeof(string));
            dt.Columns.Add("ma_so_thue", typeof(string));
            dt.Columns.Add("ten_vt", typeof(string));
            dt.Columns.Add("t_tien2", typeof(double));
            dt.Columns.Add("t_thue", typeof(double));
            dt.Columns.Add("ghi_chu", typeof(string));
            dt.Columns.Add("ma_nh", typeof(string));
            dt.Columns.Add("ten_nh", typeof(string));
       

            // ToTable keeps the view's current filter and sort order, and only rows with ct = 2
            // are kept.
            DataRow[] drs = dsReport.Tables["tbDetail"].DefaultView.ToTable().Select("ct = 2");
            string ngay_hd;
            // The foreach has no braces, so its body is the single if/else below.
            foreach (DataRow r in drs)

            if (string.IsNullOrEmpty(r["so_ct0"].ToString().Trim()))
            {
                // This check runs on the whole table, not the filtered view. A blank placeholder
                // row is added only when no row of that ma_nh has a non-empty so_ct0, and one is
                // added for each such row.
                if (dsReport.Tables["tbDetail"].Select("ma_nh = '" + r["ma_nh"].ToString() + "' AND ISNULL(so_ct0,'') NOT LIKE ''").Length == 0)
                {
                   dt.Rows.Add(1, null, null, null, "  /  /    ", null, null, null, 0, 0, null, r["ma_nh"], r["ten_nh"]);
                }
            }
            else
            {
                // ngay_ct0 must hold a DateTime here, as the cast throws on DBNull. The result is
                // day/month/four-digit year.
                ngay_hd =  string.Format("{0}/{1}/{2}",((DateTime)r["ngay_ct0"]).ToString("dd"),((DateTime)r["ngay_ct0"]).ToString("MM"),((DateTime)r["ngay_ct0"]).ToString("yyyy"));
                dt.Rows.Add(r["stt"],
                r["kh_mau_hd"], 
                r["so_seri"], 
                r["so_ct0"], 
                ngay_hd, 
                r["ten_kh"], 
                r["ma_so_thue"],
                r["ten_vt"],
                r["t_tien2"],
                r["t_thue"],
                r["ghi_chu"],
                r["ma_nh"],
                r["ten_nh"]);
            }

            return dt;
        }
        /// <summary>
        /// Copies FilteData rows into the template's first sheet from zero-based row 16. Group 1
        /// starts with a heading, each later group starts with the previous group's total row and a
        /// heading, and the last total follows the loop. Group 5 rows are hidden.
        /// </summary>
        public static void XuatExcelHTKK()
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "Excel 2003 (.xls)|*.xls";
            if (saveFileDialog1.ShowDialog() == true)
            {
                string path = saveFileDialog1.FileName;

                string pathTemp = AppDomain.CurrentDomain.BaseDirectory;
                pathTemp += "Excel-Mau\\" + "glthuebk2ND119.xls";
                // The template is synchronized into Excel-Mau before it is loaded from the
                // application folder.
                SysObj.SynchroFile(".\\Excel-Mau", "glthuebk2ND119" + ".xls");

                Workbook workbook = new Workbook();
                workbook = Workbook.Load(pathTemp);
                Worksheet worksheet = workbook.Worksheets.ElementAt(0);

                int rowID = 16;
                int CountNhom = 0;
                bool check1, check2, check3, check4, check5;
                check1 = check2 = check3 = check4 = check5 = false;
                DataTable dt = new DataTable();
                dt = FilteData();
                decimal tBanra = 0;
                decimal tThue = 0;
                // Hides zero-based columns 2, 3 and 8, which receive kh_mau_hd, so_seri and
                // ten_vt.
                worksheet.Columns[2].Hidden=true;
                worksheet.Columns[3].Hidden=true;
                worksheet.Columns[8].Hidden=true;
                // Rows must come in ma_nh order, because each flag writes a heading only the first
                // time its group appears. Trace: two group 1 rows use row 16 for the heading and
                // rows 17 and 18 for data. A group 2 row then writes the total at 19, the heading
                // at 20 and data at 21.
                foreach (DataRow rowInfo in dt.Rows)
                {
                    if (rowInfo["ma_nh"].ToString().Trim() == "1")
                    {
                        if (!check1)
                        {
                            check1 =true;
                            worksheet.Rows[rowID].Cells[1].Value = @"1." + rowInfo["ten_nh"].ToString().Trim() + ":";
                            rowID++;
                        }
                        for(int i =1;i<12;i++)
                        {
                            worksheet.Rows[rowID].Cells[i].Value = rowInfo[i-1];
                        }
                        // t_tien2 and t_thue must hold numbers. An empty value makes decimal.Parse
                        // throw, while placeholder rows carry 0.
                        tBanra += decimal.Parse(rowInfo["t_tien2"].ToString().Trim());
                        tThue += decimal.Parse(rowInfo["t_thue"].ToString().Trim());
                    }
                    if (rowInfo["ma_nh"].ToString().Trim() == "2")
                    {
                        if (!check2)
                        {
                            // If group 1 was absent, this total row is written with zero sums
                            // before the group 2 heading.
                            worksheet.Rows[rowID].Cells[1].Value = "Tổng";
                            worksheet.Rows[rowID].Cells[9].Value = tBanra;
                            worksheet.Rows[rowID].Cells[10].Value = tThue;
                            tThue = tBanra = 0;
                            rowID++;
                            check2 = true;
                            worksheet.Rows[rowID].Cells[1].Value = @"2." + rowInfo["ten_nh"].ToString().Trim() + ":";
                            rowID++;
                        }
                        for (int i = 1; i < 12; i++)
                        {
                            worksheet.Rows[rowID].Cells[i].Value = rowInfo[i - 1];
                        }
                        tBanra += decimal.Parse(rowInfo["t_tien2"].ToString().Trim());
                        tThue += decimal.Parse(rowInfo["t_thue"].ToString().Trim());
                    }
                    if (rowInfo["ma_nh"].ToString().Trim() == "3")
                    {
                        if (!check3)
                        {
                            worksheet.Rows[rowID].Cells[1].Value = "Tổng";
                            worksheet.Rows[rowID].Cells[9].Value = tBanra;
                            worksheet.Rows[rowID].Cells[10].Value = tThue;
                            tThue = tBanra = 0;
                            rowID++;
                            check3= true;
                            worksheet.Rows[rowID].Cells[1].Value = @"3." + rowInfo["ten_nh"].ToString().Trim() + ":";
                            rowID++;
                        }
                        for (int i = 1; i < 12; i++)
                        {
                            worksheet.Rows[rowID].Cells[i].Value = rowInfo[i - 1];
                        }
                        tBanra += decimal.Parse(rowInfo["t_tien2"].ToString().Trim());
                        tThue += decimal.Parse(rowInfo["t_thue"].ToString().Trim());
                    }
                    if (rowInfo["ma_nh"].ToString().Trim() == "4")
                    {
                        if (!check4)
                        {
                            worksheet.Rows[rowID].Cells[1].Value = "Tổng";
                            worksheet.Rows[rowID].Cells[9].Value = tBanra;
                            worksheet.Rows[rowID].Cells[10].Value = tThue;
                            tThue = tBanra = 0;
                            rowID++;
                            check4 = true;
                            worksheet.Rows[rowID].Cells[1].Value = @"4." + rowInfo["ten_nh"].ToString().Trim() + ":";
                            rowID++;
                        }
                        for (int i = 1; i < 12; i++)
                        {
                            worksheet.Rows[rowID].Cells[i].Value = rowInfo[i - 1];
                        }
                        tBanra += decimal.Parse(rowInfo["t_tien2"].ToString().Trim());
                        tThue += decimal.Parse(rowInfo["t_thue"].ToString().Trim());
                    }
                    if (rowInfo["ma_nh"].ToString().Trim() == "5")
                    {
                        if (!check5)
                        {
                            worksheet.Rows[rowID].Cells[1].Value = "Tổng";
                            worksheet.Rows[rowID].Cells[9].Value = tBanra;
                            worksheet.Rows[rowID].Cells[10].Value = tThue;
                            tThue = tBanra = 0;
                            rowID++;
                            check5 = true;
                            // The group 5 heading is fixed text instead of ten_nh, and both
                            // heading and data rows are hidden.
                            worksheet.Rows[rowID].Cells[1].Value = @"5. Hàng hóa, dịch vụ không phải tổng hợp trên tờ khai 01/GTGT:";
                            worksheet.Rows[rowID].Hidden = true;
                            rowID++;
                        }
                        worksheet.Rows[rowID].Hidden = true;
                        for (int i = 1; i < 12; i++)
                        {
                            worksheet.Rows[rowID].Cells[i].Value = rowInfo[i - 1];
                        }
                        tBanra += decimal.Parse(rowInfo["t_tien2"].ToString().Trim());
                        tThue += decimal.Parse(rowInfo["t_thue"].ToString().Trim());
                    }
                    // Advances for every row, so a row whose ma_nh is outside 1 to 5 leaves a
                    // blank line.
                    rowID++;
                }
                worksheet.Rows[rowID].Cells[1].Value = "Tổng";
                worksheet.Rows[rowID].Cells[9].Value = tBanra;
                worksheet.Rows[rowID].Cells[10].Value = tThue;
                // With no group 5 rows, a hidden heading, a hidden empty row and a hidden zero
                // total are still written after the last total.
                if (dt.Select("ma_nh = 5").Count() == 0)
                {
                    rowID++;
                    worksheet.Rows[rowID].Cells[1].Value = "5. Hàng hóa, dịch vụ không phải tổng hợp trên tờ khai 01/GTGT:"; 
                    worksheet.Rows[rowID].Hidden = true;
                    rowID++;
                    worksheet.Rows[rowID].Hidden = true;
                     rowID++;
                    worksheet.Rows[rowID].Cells[1].Value = "Tổng";
                    worksheet.Rows[rowID].Cells[9].Value = 0;
                    worksheet.Rows[rowID].Cells[10].Value = 0;
                    worksheet.Rows[rowID].Hidden = true;

                }
                workbook.Save(path);
                // The saved file is opened with the program associated with its extension.
                if (File.Exists(path))
                    System.Diagnostics.Process.Start(path);
            }
        }

        /// <summary>
        /// Returns the trimmed ma_nh code of the row.
        /// </summary>
        public static string GetTenNhom(DataRow dt_Row)
        {
            return dt_Row["ma_nh"].ToString().Trim();
        }
       
        private static void btnXuatXML_Click(object sender, RoutedEventArgs e)
        {
            XuatXML();
            
        }
        static void oBrowse_F4(object sender, EventArgs e)
        {
            XuatXML();
        }
        static void oBrowse_F5(object sender, EventArgs e)
        {
            XuatExcelHTKK();
        }
        /// <summary>
        /// Both the toolbar button and F4 lead here. It shows the F4 form modally with the report
        /// title and icon.
        /// </summary>
        private static void XuatXML()
        {
            FrmGLTHUEBK2AF4 frm = new FrmGLTHUEBK2AF4();
            frm.Title = title;
            SysFunc.LoadIcon(frm);
            frm.ShowDialog();
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sums a copy of tbDetail over rows with thong_tu containing 119 and ct = 2, adds the
        /// tbtong and masothue tables, and previews a copy of dsReport. Example: a 10 row with
        /// t_tien2 1000, t_thue 100, t_tien_nt2 40 and a KT row with t_tien_nt2 20 give tBanra
        /// 1000, tTienThue 100, tBanra_nt 60, tBanraGTGT_nt 40.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager _reportManager = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            DataTable dt = dsReport.Tables[1].Copy();
            double tBanra = 0;
            double tBanraGTGT = 0;
            double tTienThue = 0;
            double tBanra_nt = 0;
            double tBanraGTGT_nt = 0;
            double tTienThue_nt = 0;
            foreach (DataRow rowInfo in dt.Select("thong_tu LIKE '%119%' and ct = 2"))
            {
                // tBanra and tBanraGTGT use the same test, so they always come out equal. Only
                // tBanra_nt also counts code KT. Empty values are skipped instead of parsed.
                if ((rowInfo["ma_thue"].ToString().Trim() == "00" || rowInfo["ma_thue"].ToString().Trim() == "05" ||
                    rowInfo["ma_thue"].ToString().Trim() == "10") && (!string.IsNullOrEmpty(rowInfo["t_tien2"].ToString().Trim())))
                    tBanra += double.Parse(rowInfo["t_tien2"].ToString().Trim());
                if ((rowInfo["ma_thue"].ToString().Trim() == "00" || rowInfo["ma_thue"].ToString().Trim() == "05" ||
                    rowInfo["ma_thue"].ToString().Trim() == "10") && (!string.IsNullOrEmpty(rowInfo["t_tien2"].ToString().Trim())))
                    tBanraGTGT += double.Parse(rowInfo["t_tien2"].ToString().Trim());
                if ((rowInfo["ma_thue"].ToString().Trim() == "00" || rowInfo["ma_thue"].ToString().Trim() == "05" ||
                    rowInfo["ma_thue"].ToString().Trim() == "10") && (!string.IsNullOrEmpty(rowInfo["t_thue"].ToString().Trim())))
                    tTienThue += double.Parse(rowInfo["t_thue"].ToString().Trim());
                if ((rowInfo["ma_thue"].ToString().Trim() == "00" || rowInfo["ma_thue"].ToString().Trim() == "05" ||
                    rowInfo["ma_thue"].ToString().Trim() == "10" || rowInfo["ma_thue"].ToString().Trim() == "KT")
                    && (!string.IsNullOrEmpty(rowInfo["t_tien_nt2"].ToString().Trim())))
                    tBanra_nt += double.Parse(rowInfo["t_tien_nt2"].ToString().Trim());
                if ((rowInfo["ma_thue"].ToString().Trim() == "00" || rowInfo["ma_thue"].ToString().Trim() == "05" ||
                    rowInfo["ma_thue"].ToString().Trim() == "10") && (!string.IsNullOrEmpty(rowInfo["t_tien_nt2"].ToString().Trim())))
                    tBanraGTGT_nt += double.Parse(rowInfo["t_tien_nt2"].ToString().Trim());
                if ((rowInfo["ma_thue"].ToString().Trim() == "00" || rowInfo["ma_thue"].ToString().Trim() == "05" ||
                    rowInfo["ma_thue"].ToString().Trim() == "10") && (!string.IsNullOrEmpty(rowInfo["t_thue_nt"].ToString().Trim())))
                    tTienThue_nt += double.Parse(rowInfo["t_thue_nt"].ToString().Trim());
            }
            // Four tables means an earlier preview already added these two. Removing them lets the
            // new ones be added under the same names.
            if (dsReport.Tables.Count == 4)
            {           
                dsReport.Tables.Remove("tbTong");
                dsReport.Tables.Remove("masothue");
            }
            DataTable dtt = new DataTable();
            dtt.TableName = "tbtong";
            dtt.Columns.Add("tBanra", typeof(double));
            dtt.Columns.Add("tBanraGTGT", typeof(double));
            dtt.Columns.Add("tTienThue", typeof(double));
            dtt.Columns.Add("tBanra_nt", typeof(double));
            dtt.Columns.Add("tBanraGTGT_nt", typeof(double));
            dtt.Columns.Add("tTienThue_nt", typeof(double));
            dtt.Rows.Add(tBanra, tBanraGTGT, tTienThue, tBanra_nt, tBanraGTGT_nt, tTienThue_nt);
            dsReport.Tables.Add(dtt);
            // Hyphens and spaces are removed, then each remaining character goes to its own column
            // So0, So1 and so on. Example: 12-34 becomes 1234 in So0 to So3.
            string MaSoThue = dsReport.Tables[0].Rows[0]["M_MA_THUE"].ToString();
            DataTable dtMaSoThue = new DataTable();
            MaSoThue = MaSoThue.Replace("-", "");
            MaSoThue = MaSoThue.Replace(" ", "");
            dtMaSoThue.TableName = "masothue";
            string[] ky_tu_MaSoThue = new string[MaSoThue.Length];
            for (int i = 0; i < MaSoThue.Length; i++)
            {
                dtMaSoThue.Columns.Add("So" + i.ToString(), typeof(char));
                ky_tu_MaSoThue[i] = MaSoThue[i].ToString();
            }
            dtMaSoThue.Rows.Add(ky_tu_MaSoThue);
            dsReport.Tables.Add(dtMaSoThue);
            // Working on a copy keeps the blanked customer names out of the grid's data. The
            // copy's view starts unsorted, so the current sort is copied across.
            DataSet ds = dsReport.Copy();
            ds.Tables["tbDetail"].DefaultView.Sort = dsReport.Tables["tbDetail"].DefaultView.Sort;
            for (int i = 0; i < ds.Tables["tbDetail"].Rows.Count; i++)
            {
                // Rows with an empty ma_ct get their ten_kh and ten_kh2 cleared in the copy only.
                if (ds.Tables["tbDetail"].Rows[i]["ma_ct"].ToString().Trim().Equals(""))
                {
                    ds.Tables["tbDetail"].Rows[i]["ten_kh"] = "";
                    ds.Tables["tbDetail"].Rows[i]["ten_kh2"] = "";
                }
            }
            ds.Tables["tbDetail"].DefaultView.RowFilter = "thong_tu LIKE '%119%' and ct = 2";
            _reportManager.Preview(ds);

        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns the query with the parameter form's current values. The cbNhom_ct value must
            // parse as an integer.
            CallGridGLTHUEBK2A(false, _frmGLTHUEBK2A.txtTuNgay.Value, _frmGLTHUEBK2A.txtDenNgay.Value, Int32.Parse(_frmGLTHUEBK2A.cbNhom_ct.Value.ToString()), _frmGLTHUEBK2A.GetCondition(), kindStyleReport);
        }

        /// <summary>
        /// Reads M_LAN from the options, upper-cased. V selects Vbrowse1 or Vbrowse2 and any other
        /// language selects Ebrowse1 or Ebrowse2. A kindReport other than 0 or 1 returns an empty
        /// string.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string btdata = string.Empty;
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            btdata = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            btdata = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            btdata = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            btdata =commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            

            return btdata;
           
        }
    }
}
