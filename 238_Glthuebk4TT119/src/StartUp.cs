/*
 * Runs a tax report screen from a menu command. Run reads system values, builds a one-row info
 * table, loads the command record and shows the criteria form FrmGLTHUEBK3A, then ends the process
 * when that form closes. CallGridGLTHUEBK3A runs the command's stored procedure through one shared
 * static SqlCommand, names the three returned tables and shows the detail table in a browse grid.
 * Later refreshes reuse the same parameters and rebuild the grid in place. Grid keys and toolbar
 * buttons lead to sorting and renumbering, an Excel export, an XML export form, a report preview,
 * reopening the criteria form and a company status check. All state lives in static fields, so the
 * first call with isFirstLoad true must come before any handler that reads oBrowse, dsReport or
 * cmd.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Collections.Generic;
using JalroTra;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Excel;
using Microsoft.Win32;
using System.IO;

namespace Glthuebk4TT119
{
    /// <summary>
    /// Entry point that overrides StartupBase.Run. Its static fields are shared by the criteria
    /// form, the browse grid and every key handler.
    /// </summary>
    class StartUp: StartupBase
    {
        /// <summary>
        /// A single-row table of period and code values. It is appended to each report dataset, so
        /// the report preview can read it alongside the procedure results.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// The main browse grid. It is created only on first load, and refreshes and all handlers
        /// reuse it.
        /// </summary>
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static FrmGLTHUEBK3A _frmGLTHUEBK3A;
        public static DataRow commandInfo;
        /// <summary>
        /// Replaced on every load. Tables 0 to 2 are renamed to tbTongDorsarel, tbDetail and
        /// tbHTKK, and the info table is added after them.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Chooses the browse field list (0 or 1) in fieldShow and the report layout in the F7
        /// preview. It stays -1 until the first load.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string tableList = "v_GLTHUEBK3A";
        /// <summary>
        /// One command for the whole session. Its parameters are added on first load and only
        /// reassigned on refresh, because adding them again would create duplicate parameter names.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DateTime M_ngay_ct0, ngay_ct1, ngay_ct2;
        public static string K_XML = "";
        private static string title = "";
        /// <summary>
        /// Defaults to "4" and is overwritten by the command record's parameter column in Run.
        /// </summary>
        public static string M_MA_TC = "4";
        public override void Run()
        {
            StartupBase.Namespace = "Glthuebk4TT119";
            try
            {
                // The cast throws if the system variable is not a DateTime. That exception is
                // caught below and logged.
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

                dtInfo = new DataTable();
                dtInfo.TableName = "tbInfo";

                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Columns.Add("M_MA_THUE", typeof(string));
                dtInfo.Columns.Add("M_MA_NT0", typeof(string));
                // The row starts with default DateTime values and empty codes. Nothing in this
                // class fills it in.
                dtInfo.Rows.Add(new object[] { new DateTime(),
                    new DateTime(), "", ""});
                K_XML = StartupBase.SysObj.GetOption("K_XML").ToString();
                commandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                // When no command record is found, nothing is shown and Run returns silently.
                if (commandInfo != null)
                {
                    M_MA_TC = commandInfo["parameter"].ToString();
                    title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    // The title comes from "bar" for language "V" and from "bar2" otherwise.
                    // Cat_Dau is applied in both cases.
                    if (StartupBase.M_LAN != "V")
                        title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    _frmGLTHUEBK3A = new FrmGLTHUEBK3A();
                    _frmGLTHUEBK3A.Title = title;
                    _frmGLTHUEBK3A.ShowDialog();
                    // ShowDialog blocks. After the criteria form closes, Exit(0) ends the whole
                    // process even if other windows remain.
                    System.Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Loads report data. With isFirstLoad true it builds the command, the grid and the
        /// toolbar, then blocks in the grid's dialog. With false it only reruns the query and
        /// rebinds the existing grid.
        /// </summary>
        public static void CallGridGLTHUEBK3A(bool isFirstLoad, object StartDate, object EndDate, int Nhom_ct, string Ma_tc, string strCondition, int kindReport, string order, string loai_kk)
        {
            kindStyleReport = kindReport;
            // Returns an empty field list for report kinds other than 0 and 1.
            string fieldsShow = fieldShow(kindStyleReport);
            if (isFirstLoad)
            {
                ngay_ct1 = Convert.ToDateTime(StartDate);
                ngay_ct2 = Convert.ToDateTime(EndDate);

                // The procedure name comes from the command record's store_proc column. The seven
                // placeholders must stay in the order the procedure declares them.
                cmd.CommandText = "Exec " + (commandInfo["store_proc"]?.ToString() + " @StartDate, @EndDate, @Nhom_ct, @Ma_tc, @Condition,@order, @Loai_kk");
                // Null or empty dates are sent as an empty string. Any other value must be a boxed
                // DateTime, which is formatted as eight digits (year, month, day).
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(Convert.ToString(StartDate)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value =  string.IsNullOrEmpty(Convert.ToString(EndDate)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Nhom_ct", SqlDbType.Int).Value = Nhom_ct;
                cmd.Parameters.Add("@Ma_tc", SqlDbType.VarChar, 100).Value = Ma_tc;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                cmd.Parameters.Add("@order", SqlDbType.Int).Value = order;
                cmd.Parameters.Add("@Loai_kk", SqlDbType.VarChar).Value =  loai_kk;

                // The procedure must return at least three result sets, or the table renaming
                // below throws.
                dsReport = JalroTra.Sql.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[2].TableName = "tbHTKK";
                // The first load adds dtInfo itself, but a refresh adds a copy. A DataTable can
                // belong to only one DataSet, and dtInfo already belongs to the first dsReport.
                dsReport.Tables.Add(dtInfo);
                // The grid binds to the default view of tbDetail. Sorting in SapXep changes that
                // view.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, dsReport.Tables[1].DefaultView, fieldsShow);
                
                // Handlers are attached only once, on first load. CTRL_L reuses the CTRL_R
                // delegate type.
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F11 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F11(oBrowse_F11);

                oBrowse.frmBrw.Title = title;

                oBrowse.SetRowColorByTag2("bold", "1");
                object oTBR = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = Visibility.Collapsed;
                if (oTBR != null)
                {

                    ToolBar oTB = oTBR as ToolBar;

                    //Thêm xuất xml
                    JalroTra.ToolBarButton objBTNXML = new JalroTra.ToolBarButton();
                    objBTNXML.Name = "btnF4";
                    objBTNXML.Text = "Xuất XML";
                    objBTNXML.ToolTip = "F4";
                    objBTNXML.ImagePath = "Images\\Export.png";
                    objBTNXML.BorderBrush = Brushes.Transparent;
                    objBTNXML.Click += new RoutedEventHandler(btnXuatXML_Click);
                    // The insert positions are item indexes in the report toolbar. Because the XML
                    // button goes in first, it shifts the items that the index 7 insert sees.
                    oTB.Items.Insert(2, objBTNXML);

                    //kiểm tra tình trạng DN
                    JalroTra.ToolBarButton objbtnMstInfo = new JalroTra.ToolBarButton();
                    objbtnMstInfo.Name = "btnMstInfo";
                    objbtnMstInfo.Text = "Kiểm tra tình trạng DN";
                    objbtnMstInfo.ImagePath = AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png";
                    objbtnMstInfo.BorderBrush = Brushes.Transparent;
                    objbtnMstInfo.Click += new RoutedEventHandler(btnMstInfo_Click);
                    // Insert throws if the toolbar has fewer than seven items at this point.
                    oTB.Items.Insert(7, objbtnMstInfo);

                    JalroTra.ToolBarButton btnDetail = oTB.FindName("btnDetail") as JalroTra.ToolBarButton;
                    // There is no null check here, so tbReport must contain btnDetail and
                    // btnOption.
                    btnDetail.Text = "Excel-HTKK";

                    JalroTra.ToolBarButton btnOption= oTB.FindName("btnOption") as JalroTra.ToolBarButton;
                    btnOption.Text = "Sắp xếp";
                }
            }
            else
            {
                // On refresh only the parameter values change. The command text and the parameter
                // collection stay as built on first load.
                cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(Convert.ToString(StartDate)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(Convert.ToString(EndDate)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@Nhom_ct"].Value = Nhom_ct;
                cmd.Parameters["@Ma_tc"].Value = Ma_tc;
                cmd.Parameters["@Condition"].Value = strCondition;
                cmd.Parameters["@order"].Value = order;
                cmd.Parameters["@Loai_kk"].Value = loai_kk;

                dsReport = JalroTra.Sql.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[2].TableName = "tbHTKK";
                dsReport.Tables.Add(dtInfo.Copy());

                //Xóa sum
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.DataGrid.FieldLayouts.Clear();

                //tao lai cot
                FieldLayout fl = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, fieldsShow, dsReport.Tables[1]);
                oBrowse.DataGrid.FieldLayouts.Add(fl);

                //tao lai sum
                SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, fieldsShow);

                //gan lai du lieu
                oBrowse.frmBrw.oBrowse.DataSource = dsReport.Tables[1].DefaultView;
                oBrowse.SetActiveRecord();
            }

            // This runs at background priority, so the status update for the distinct tax codes in
            // the grid happens after pending UI work. It runs on every load.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                string mst = GetMst4Check();
                SysLib.SysUtil.Mst.UpdateStatus(mst);
            }), DispatcherPriority.Background);


            // Only the first load opens the grid modally. When the grid closes, the criteria form
            // is closed and the process exits. Refresh calls return at once because the grid is
            // already open.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "Glthuebk4TT156Browse";
              
                oBrowse.ShowDialog();
                _frmGLTHUEBK3A.Close();
                System.Environment.Exit(0);
            }

        }

        /// <summary>
        /// Shows the criteria form again in refresh mode. Focus is deferred until the form is
        /// visible. The Closing handler cancels the close and hides the form, so the same instance
        /// survives for the next CTRL_R.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmGLTHUEBK3A.isFirstLoad = false;
            _frmGLTHUEBK3A.Visibility = Visibility.Visible;
            _frmGLTHUEBK3A.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmGLTHUEBK3A.txtYear2.Focus();
            }), DispatcherPriority.Background);
            _frmGLTHUEBK3A.Closing += new CancelEventHandler((ss, ee) =>
            { ee.Cancel = true; _frmGLTHUEBK3A.Visibility = Visibility.Hidden; });
        }
        private static void oBrowse_F11(object sender, EventArgs e)
        {

            // F11 opens the sort choice and reorders both views.
            SapXep();

        }

        /// <summary>
        /// Asks for a sort order. The grid view is always sorted by ma_ms and tbHTKK by ftag first,
        /// and any other choice keeps only those keys. Both views are then renumbered.
        /// </summary>
        private static void SapXep()
        {
            DataView oDV = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            FrmGLTHueBK4AOrder frm = new FrmGLTHueBK4AOrder();
            frm.ShowDialog();
            if (frm.isOk)
            {
                string sortString = "ma_ms";
                string sortString2 = "ftag";
                switch(frm.txtOrder.Text)
                {
                    case "1":
                        sortString += ",ngay_ct0,so_ct0,so_ct";
                        sortString2 += ",ngay_ct0sort,so_ct0,so_ctsort";
                        break;
                    case "2":
                        sortString += ",ngay_ct,so_ct0,so_ct";
                        sortString2 += ",ngay_ctsort,so_ct0,so_ctsort";
                        break;
                    case "3":
                        sortString += ",thue_suat,ngay_ct0,so_ct0,so_ct";
                        sortString2 += ",thue_suat,ngay_ct0sort,so_ct0,so_ctsort";
                        break;
                    case "4":
                        sortString += ",ngay_ct,thue_suat,so_ct0,so_ct";
                        sortString2 += ",ngay_ctsort,thue_suat,so_ct0,so_ctsort";
                        break;
                    default: 
                        break;

                }
                // The grid view sorts on grid columns, while tbHTKK sorts on its own ngay_ct0sort
                // and so_ctsort columns.
                oDV.Sort = sortString;
                dsReport.Tables["tbHTKK"].DefaultView.Sort = sortString2;
                string tmpMa_ms = "";
                int tmpi = 1;
                // Non-blank curr_row values are renumbered from 1 inside each run of equal ma_ms
                // values, and blank ones stay blank. For example, ma_ms values A, A, B become 1,
                // 2, 1. A blank row between two A rows does not reset the count.
                for(int i = 0; i < oDV.Count; i++)
                {
                    if (!string.IsNullOrEmpty(oDV[i]["curr_row"].ToString().Trim()))
                    {
                        if (!oDV[i]["ma_ms"].ToString().Equals(tmpMa_ms))
                        {
                            tmpi = 1;
                            tmpMa_ms = oDV[i]["ma_ms"].ToString();
                            oDV[i]["curr_row"] = tmpi.ToString();
                        }
                        else
                        {
                            tmpi++;
                            oDV[i]["curr_row"] = tmpi.ToString();
                        }
                    }
                }
                // Numeric or blank stt values are numbered consecutively. Any non-numeric stt
                // keeps its text and resets the count. For example, "I", blank, "5", "II", "3"
                // become "I", "1", "2", "II", "1".
                tmpi = 0;
                int tmpA;
                for (int i = 0; i < dsReport.Tables["tbHTKK"].DefaultView.Count; i++)
                {
                    if (int.TryParse(dsReport.Tables["tbHTKK"].DefaultView[i]["stt"].ToString(), out tmpA) ||
                        string.IsNullOrEmpty(dsReport.Tables["tbHTKK"].DefaultView[i]["stt"].ToString().Trim()))
                    {
                        tmpi++;
                        dsReport.Tables["tbHTKK"].DefaultView[i]["stt"] = tmpi.ToString();
                    }
                    else
                    {
                        tmpi = 0;
                    }
                }
            }

        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {

            XuatExcelHTKK();
        }
        /// <summary>
        /// Fills the Excel template from tbHTKK in its current sorted order. The template is first
        /// synchronized into the Excel-Mau folder and then loaded from the base directory.
        /// </summary>
        public static void XuatExcelHTKK()
        {
            try
            {
                DataTable tbHTKK = dsReport.Tables["tbHTKK"].DefaultView.ToTable();
                string filePath = AppDomain.CurrentDomain.BaseDirectory;
                filePath = filePath + "\\Excel-Mau\\GLTHUEBK4TT119.xls";
                StartupBase.SysObj.SynchroFile(".\\Excel-Mau", "GLTHUEBK4TT119.xls");
                Workbook wbk = Workbook.Load(filePath);


                // Removing this column makes positions 0 to 11 line up with the template cells.
                // The table must still have at least twelve columns afterwards.
                if (tbHTKK.Columns.Contains("loai_hd_thue")) tbHTKK.Columns.Remove("loai_hd_thue");

                // Hides zero-based template columns 2, 3, 8 and 10, which hold item, unit, invoice
                // date and tax rate per the cell comments below.
                wbk.Worksheets[0].Columns[2].Hidden = true;
                wbk.Worksheets[0].Columns[3].Hidden = true;
                wbk.Worksheets[0].Columns[8].Hidden = true;
                wbk.Worksheets[0].Columns[10].Hidden = true;

                // Data starts at zero-based sheet row 16. Columns 8 to 10 are written as raw
                // values so amounts and rates stay numeric, and the others are written as text.
                for (int rows = 0; rows < tbHTKK.Rows.Count; rows++)
                {
                    wbk.Worksheets[0].Rows[16 + rows].Cells[1].Value = tbHTKK.Rows[rows][0].ToString(); // stt
                    wbk.Worksheets[0].Rows[16 + rows].Cells[2].Value= tbHTKK.Rows[rows][1].ToString(); // Mặt hàng
                    wbk.Worksheets[0].Rows[16 + rows].Cells[3].Value = tbHTKK.Rows[rows][2].ToString(); // Đơn vị tính
                    wbk.Worksheets[0].Rows[16 + rows].Cells[4].Value = tbHTKK.Rows[rows][3].ToString(); // Số lượng
                    wbk.Worksheets[0].Rows[16 + rows].Cells[5].Value = tbHTKK.Rows[rows][4].ToString(); // Đơn giá
                    wbk.Worksheets[0].Rows[16 + rows].Cells[6].Value = tbHTKK.Rows[rows][5].ToString(); // MST Người bán
                    wbk.Worksheets[0].Rows[16 + rows].Cells[7].Value = tbHTKK.Rows[rows][6].ToString(); // Số hóa đơn
                    wbk.Worksheets[0].Rows[16 + rows].Cells[8].Value = tbHTKK.Rows[rows][7].ToString(); // Ngày hóa đơn
                    wbk.Worksheets[0].Rows[16 + rows].Cells[9].Value = tbHTKK.Rows[rows][8]; // Doanh số chưa thuế
                    wbk.Worksheets[0].Rows[16 + rows].Cells[10].Value = tbHTKK.Rows[rows][9]; // Thuế suẩt
                    wbk.Worksheets[0].Rows[16 + rows].Cells[11].Value = tbHTKK.Rows[rows][10]; // Thuế GTGT
                    wbk.Worksheets[0].Rows[16 + rows].Cells[12].Value = tbHTKK.Rows[rows][11].ToString(); // Ghi chú
                }

                //save and open files

                Microsoft.Win32.SaveFileDialog objSaveFile = new Microsoft.Win32.SaveFileDialog();

                objSaveFile.DefaultExt = ".xls"; // Default file extension

                objSaveFile.Filter = "Excel documents (.xls)|*.xls";// Filter files by extension

                bool? result = objSaveFile.ShowDialog();

                //get the file name

                if (result == true)
                {
                    string fileName = objSaveFile.FileName;
                    wbk.Save(fileName);

                    // A saved file is opened with the program associated with its extension.
                    if (File.Exists(fileName))
                        Process.Start(fileName);
                }
            }
            catch
            {
                // Any failure, including a missing template, shows this same file-in-use message.
                JalroTra.ExMessageBox.Show(2730, "File đang mở vui lòng đóng lại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private static void btnXuatXML_Click(object sender, RoutedEventArgs e)
        {
            XuatXML();
        }

        /// <summary>
        /// Collects trimmed ma_so_thue values from the grid's current view. It skips empty values
        /// and the two listed codes, removes duplicates and joins the rest with semicolons. For
        /// example, A, blank, A, B gives "A;B", and no usable codes give "".
        /// </summary>
        private static string GetMst4Check()
        {
            DataView dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;

            var MstList = new List<string>();
            foreach (DataRowView r in dv)
            {
                var Mst = r["ma_so_thue"].ToString().Trim();
                //Không lấy Mst thuế = "1000000001" hoặc "100000001".
                if (Mst == string.Empty || Mst == "100000001" || Mst == "1000000001") continue;

                MstList.Add(Mst);
            }

            return string.Join(";", MstList.Distinct());
        }
        /// <summary>
        /// Checks the status of the grid's companies. An empty code list shows a message and stops.
        /// A non-empty result opens a list of closed or halted companies, and an empty result is
        /// reported as all companies active.
        /// </summary>
        private static void btnMstInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string MstList = GetMst4Check();
                if (string.IsNullOrEmpty(MstList))
                {
                    ExMessageBox.Show(2996, "Không có thông tin DN để kiểm tra!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                var DataReceive = SysLib.SysUtil.Mst.CheckStatus(MstList);

                // Each field spec is column:width:header plus flags, separated by semicolons.
                // English headers are used only when M_LAN is "E".
                string fieldShow = "stt:45:h=Stt:N:FL;mst:100:h=Mã số thuế:FL;ten_cty:250:h=Tên công ty;tinh_trang:250:h=Tình trạng";
                if (StartupBase.M_LAN == "E") fieldShow = "stt:45:h=No.:N:FL;mst:100:h=Tax code:FL;ten_cty:250:h=Company name;tinh_trang:250:h=Status";

                if (DataReceive.Rows.Count > 0)
                    ShowBrowseMST(DataReceive, fieldShow, StartupBase.M_LAN == "V" ? "Danh sách các DN đóng cửa, tạm dừng" : "List of customers closed or halted");
                else
                    ExMessageBox.Show(2990, "Các DN đều có tình trạng \"Đang hoạt động\"", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception)
            {
                // Any exception from the lookup, including network errors, ends up in this one
                // message.
                JalroTra.ExMessageBox.Show(1123, "Lỗi, không lấy được thông tin dữ liệu. Vui lòng kiểm tra lại đường truyền mạng hoặc liên hệ Vendorix để hỗ trợ.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Opens a separate modal browse over the given table. Its local oBrowse hides the static
        /// grid field, so the main grid is not affected. The language change runs at background
        /// priority after the dialog starts.
        /// </summary>
        public static void ShowBrowseMST(DataTable data, string fields, string title)
        {
            LorlaNor.SM.FormBrowse.FormBrowse oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, data.DefaultView, fields);

            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(title);
            oBrowse.frmBrw.LanguageID = "Glthuebk3TT119_MST";

            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                oBrowse.frmBrw.ChangeLanguage(StartupBase.M_LAN);
            }));

            oBrowse.ShowDialog();
            return;
        }

        private static void oBrowse_F4(object sender, EventArgs e)
        {
            XuatXML();
        }

        /// <summary>
        /// Both F4 and the toolbar's XML button open this same modal export form with the report
        /// title.
        /// </summary>
        static void XuatXML()
        {
            FrmGLTHUEBK3AF4 frm = new FrmGLTHUEBK3AF4();
            frm.Title = title;
            LorlaNor.SysFunc.LoadIcon(frm);
            frm.ShowDialog();
        }

        /// <summary>
        /// Previews the report named by rep_file with the current layout kind. It works on a copy,
        /// so clearing names and filtering rows do not touch the grid's data. Rows with an empty
        /// stt_rec get blank names, and only rows with ct = 2 are shown.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager objReport = new SmReport.ReportManager(StartupBase.SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);

            DataSet dsTest = dsReport.Copy();
            for (int i = 0; i < dsTest.Tables["tbDetail"].Rows.Count; i++)
            {
                if (dsTest.Tables["tbDetail"].Rows[i]["stt_rec"].ToString().Trim().Equals(""))
                {
                    dsTest.Tables["tbDetail"].Rows[i]["ten_kh"] = "";
                    dsTest.Tables["tbDetail"].Rows[i]["ten_kh2"] = "";
                }

            }

            dsTest.Tables["tbDetail"].DefaultView.RowFilter = "ct = 2";

            objReport.Preview(dsTest);
        }

        /// <summary>
        /// Reruns the query with the criteria form's current values. A type list containing "*"
        /// collapses to "*", so "1,*,3" becomes "*". The order is the list index plus one, so the
        /// second entry sends "2". Nhom_ct must parse as an integer, or the handler throws.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var loai_kk = _frmGLTHUEBK3A.cbLoai_kk.GetListValue();
            if (loai_kk.Split(',').Contains("*")) loai_kk = "*";
            CallGridGLTHUEBK3A(false, _frmGLTHUEBK3A.txtTuNgay.Value, _frmGLTHUEBK3A.txtDenNgay.Value,
                int.Parse(_frmGLTHUEBK3A.cbNhom_ct.Value.ToString()), _frmGLTHUEBK3A.txtma_tc.Text.ToString().Trim(), _frmGLTHUEBK3A.GetCondition(), kindStyleReport,
                (_frmGLTHUEBK3A.cbOrder.SelectedIndex + 1).ToString(), loai_kk);
            
        }

        /// <summary>
        /// Chooses the browse column list from the command record. Language "V" (checked
        /// case-insensitively) uses the V columns and any other value uses the E columns. Kinds 0
        /// and 1 map to browse1 and browse2, and any other kind returns "".
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string fieldList = string.Empty;

            switch (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            fieldList = commandInfo["Vbrowse1"].ToString();
                            break;

                        case 1:
                            fieldList = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;

                default:
                    switch (kindReport)
                    {
                        case 0:
                            fieldList = commandInfo["Ebrowse1"].ToString();
                            break;

                        case 1:
                            fieldList = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;

            }
            return fieldList;
        }

    }


    /// <summary>
    /// Wraps a single string in a public id field.
    /// </summary>
    public class JsonKeyValue
    {
        public string id;
        public JsonKeyValue(string value)
        {
            this.id = value;
        }
    }

    /// <summary>
    /// Holds a username and password as two settable properties.
    /// </summary>
    public class Authenticate
    {
        public string username { get; set; }
        public string password { get; set; }
    }



}
