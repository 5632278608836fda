/*
 * Shows import errors and records that already exist to the user, and lets them continue or stop.
 * addCommentToExcel_Infragistic writes error notes into the source Excel workbook, sheet by sheet,
 * and then opens the file. GenStringBrowseErr builds the column spec for the error browse, and
 * ShowBrowseError shows it with an extra toolbar button that calls ExportExcelNoticeErr.
 * DataGrid_Loaded styles that grid's rows each time the visible records change. DmIsOverWrite
 * looks for an "isoverwrite" table in the import result, lists the existing codes and, if the user
 * confirms, runs the posting procedure's second step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using Infragistics.Documents.Excel;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmErrorLib;
using System.Windows.Input;
using LorlaNor;
using ToolBarButton = JalroTra.ToolBarButton;

namespace NorsaNo
{
    internal partial class C_ImportVoucher
    {
        public static string strException = "";
        public static Int32 iErr = 0;
        /// <summary>
        /// When true, DmIsOverWrite never opens the confirmation window, so win.isContinute stays
        /// false and the method returns false.
        /// </summary>
        public static bool isShowAllErr = true;
        /// <summary>
        /// Needs a "sheet" column to split errors by worksheet. With no such column, or no
        /// non-empty sheet names, every error goes to the first worksheet. Runs
        /// GenCommentErrToExcel on each target sheet, saves to the same path, then opens the file
        /// with the shell's default program.
        /// </summary>
        private static void addCommentToExcel_Infragistic(string path, DataTable tbErr)
        {
            FileInfo ofi = new FileInfo(path);
            List<string> lstsheet = new List<string>();
            if (tbErr.Columns.Contains("sheet"))
            {
                // Grouping by trimmed sheet name and keeping only the keys gives the distinct
                // names. For example "S1", " S1", "S2" and null give S1, S2 and null, and the null
                // key is dropped on the next line.
                lstsheet = tbErr.AsEnumerable().GroupBy(
                  b => b.Field<string>("sheet") == null ? null : b.Field<string>("sheet").Trim())
               .Select(g => new
               {
                   sheet = g.Key,
               }).Select(x => x.sheet).ToList();
                lstsheet = lstsheet.Where(x => !string.IsNullOrEmpty(x)).ToList();
            }
            if (ofi.Exists)
            {
                Workbook wb = null;
                // FileShare.ReadWrite lets the workbook load while another process has it open.
                // The stream is closed before wb.Save writes back to the same path.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    wb = Workbook.Load(fs);
                }
                if (lstsheet.Count > 0)
                {
                    foreach (string sheetName in lstsheet)
                    {
                        Worksheet ws = wb.Worksheets[sheetName];
                        // Matching uses the same trimming as the grouping, so " S1" rows land on
                        // sheet "S1". A DBNull sheet becomes "", which no kept name equals.
                        var query = tbErr.Select().Where(x => x["sheet"].ToString().Trim().Equals(sheetName));
                        DataTable tbErrBysheet = query.CopyToDataTable();
                        GenCommentErrToExcel(tbErrBysheet, ws);
                    }
                }
                else
                {
                    Worksheet ws = wb.Worksheets[0];
                    GenCommentErrToExcel(tbErr, ws);
                }
                wb.Save(path);
                wb = null;
            }

            // Runs whether or not the file existed, so the path is opened even when no comments
            // were written.
            using (System.Diagnostics.Process p = new System.Diagnostics.Process())
            {
                p.StartInfo = new System.Diagnostics.ProcessStartInfo(path);
                p.Start();
            }
        }    
        /// <summary>
        /// Comma-separated list of codes, kept as a single string.
        /// </summary>
        private static string dsMaImexErr = "FA01,FA02,TN01,CO301,GL01,CA01,FX01,FX02,CO02,CO01,CO07,IN01,IN02,IN03,AP01,AP02,IN11,AR07,AP04,AP03,AP05,AR06,IN09,AP06,AP07";
        private static string ChepDe = "";
      
        /// <summary>
        /// Makes one entry per column of StartUp.tbNoticErr except the last two, named col1, col2
        /// and so on, with a header word that depends on M_LAN. Columns 1 and 2 get width 60 and
        /// column 3 gets width 200, each with ":FL". For example, 6 columns give slg 4:
        /// "col1:H=Field 1:60:FL;col2:H=Field 2:60:FL;col3:H=Field 3:200:FL;col4:H=Field 4". Two or
        /// fewer columns give "".
        /// </summary>
        public static  string GenStringBrowseErr()
        {
            string lstcolname = string.Empty;
            Int32 slg = StartUp.tbNoticErr.Columns.Count - 2;
            for (int i = 0; i < slg; i++)
            {
                if (StartupBase.M_LAN.Equals("V"))
                {
                    if (i >= 3) lstcolname += (string.IsNullOrEmpty(lstcolname) ? string.Empty : ";") + "col" + (i + 1) + ":H=Trường " + (i + 1);
                    else
                    {
                        if (i == 0) lstcolname += (string.IsNullOrEmpty(lstcolname) ? string.Empty : ";") + "col" + (i + 1) + ":H=Trường " + (i + 1) + ":60:FL";
                        else if (i == 1) lstcolname += (string.IsNullOrEmpty(lstcolname) ? string.Empty : ";") + "col" + (i + 1) + ":H=Trường " + (i + 1) + ":60:FL";
                        else if (i == 2) lstcolname += (string.IsNullOrEmpty(lstcolname) ? string.Empty : ";") + "col" + (i + 1) + ":H=Trường " + (i + 1) + ":200:FL";
                    }
                }
                else
                {
                    if (i >= 3) lstcolname += (string.IsNullOrEmpty(lstcolname) ? string.Empty : ";") + "col" + (i + 1) + ":H=Field " + (i + 1);
                    else
                    {
                        if (i == 0) lstcolname += (string.IsNullOrEmpty(lstcolname) ? string.Empty : ";") + "col" + (i + 1) + ":H=Field " + (i + 1) + ":60:FL";
                        else if (i == 1) lstcolname += (string.IsNullOrEmpty(lstcolname) ? string.Empty : ";") + "col" + (i + 1) + ":H=Field " + (i + 1) + ":60:FL";
                        else if (i == 2) lstcolname += (string.IsNullOrEmpty(lstcolname) ? string.Empty : ";") + "col" + (i + 1) + ":H=Field " + (i + 1) + ":200:FL";
                    }
                }
            }
            return lstcolname;
        }
        /// <summary>
        /// Closes the waiting window first so it does not cover the modal browse. An empty fields
        /// spec shows nothing. obj travels in the new button's Tag so that _btnExportErr_Click can
        /// pass it to ExportExcelNoticeErr.
        /// </summary>
        public static void ShowBrowseError(DataTable data, string fields, string title, string[] obj)
        {
            if (StartUp.waiting != null) StartUp.waiting.Close();

            if (!string.IsNullOrEmpty(fields))
            {
                LorlaNor.SM.FormBrowse.FormBrowse oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(data.DefaultView, fields);
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(title);

               ToolBar toolbar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                if (toolbar != null)
                {

                    // Inserting at i + 1 makes Count grow. The next pass then sees the new button,
                    // whose name is "btnExportErr", so only one button is added after btnExport.
                    for (int i = 0; i < toolbar.Items.Count; i++)
                    {
                        ToolBarButton item = toolbar.Items[i] as ToolBarButton;
                        if (item.Name.Equals("btnExport"))
                        {
                            ToolBarButton btn = new ToolBarButton();
                            btn.Name = "btnExportErr";
                            btn.ImagePath = "Images\\Export.png";
                            btn.Text = "Kết xuất dữ liệu gốc";
                            btn.Text2 = "Export original data";
                            btn.BorderBrush = null;
                            btn.Tag = obj;
                            btn.Click += _btnExportErr_Click;
                            toolbar.Items.Insert(i + 1, btn);
                        }
                    }
                }
                oBrowse.DataGrid.Loaded += DataGrid_Loaded;
                oBrowse.frmBrw.LanguageID = "WelroTorCt_4";
                // The language change is queued at Background priority, so it runs after the
                // window has started loading, not before the dialog opens.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    oBrowse.frmBrw.ChangeLanguage(StartupBase.M_LAN);
                }));
                oBrowse.ShowDialog();
            }
        }

        private static void _btnExportErr_Click(object sender, RoutedEventArgs e)
        {
            ToolBarButton btn = sender as ToolBarButton;
            string[] tag= btn.Tag as string[];
            ExportExcelNoticeErr(tag);
            
        }

        /// <summary>
        /// Rows whose tag is "0" are bold. If their col2 is blank, the col3 cell also gets its own
        /// value as a tooltip. Other rows are normal weight, and the cells named in their
        /// "candrilldown" value get the link style.
        /// </summary>
        private static void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            // Runs again on every change to the records in view and walks all records each time.
            // Both branches set FontWeight, so each pass overwrites the weight from the last one.
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {

                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);
                        if (recordPresenter != null && record.RecordType == RecordType.DataRecord)
                            if ((record.DataItem as DataRowView)["tag"].ToString().Equals("0"))
                            {
                                recordPresenter.FontWeight = FontWeights.Bold;
                                if ((record.DataItem as DataRowView)["tag"].ToString().Equals("0") && string.IsNullOrEmpty((record.DataItem as DataRowView)["col2"].ToString().Trim()))
                                {
                                    foreach (Cell cell in record.Cells)
                                    {
                                        if (cell.Field.Name.Equals("col3"))
                                        {
                                            CellValuePresenter cellValue = CellValuePresenter.FromCell(cell);
                                            cellValue.ToolTip = cellValue.Value;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                recordPresenter.FontWeight = FontWeights.Normal;
                                DataRowView row = (record.DataItem as DataRowView);
                                //Check if has candrilldown column
                                if (row.DataView.Table.Columns.Contains("candrilldown"))
                                {
                                    string tmpD = row["candrilldown"].ToString().Trim();
                                    if (!string.IsNullOrEmpty(tmpD))
                                    {
                                        // Each ';' entry must have a ':'. The text after the first
                                        // ':' is the field name. For example "a:ma_vt;b:tk" styles
                                        // the ma_vt and tk cells of that row.
                                        string[] arr = tmpD.Split(';');
                                        foreach (string str in arr)
                                        {
                                            foreach (Cell cell in record.Cells)
                                            {
                                                if (cell.Field.Name.Equals(str.Split(':')[1]))
                                                    cell.EditorStyle = BrowseHelper.GetLinkPadCellStyle(cell.Field.Name);
                                            }
                                        }
                                    }
                                }
                            }
                    }
                }
            };
            // Record fixing and filtering are turned on only once the application is idle, after
            // the initial load work is done.
            grid.Dispatcher.BeginInvoke((Action)(() =>
            {
                grid.FieldLayoutSettings.AllowRecordFixing = Infragistics.Windows.DataPresenter.AllowRecordFixing.Top;
                grid.FieldSettings.AllowRecordFiltering = true;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            // Detaching makes the handler run only once per grid, so a second Loaded event cannot
            // add another RecordsInViewChanged handler.
            grid.Loaded -= DataGrid_Loaded;
        }

        #region KIEM TRA NGHIEP VU
        /// <summary>
        /// Returns true when there is no "isoverwrite" table or it has no rows. The first cell of
        /// that table is a code that picks the columns and title, and any code not listed leaves
        /// both empty. When ChepDe is "0" the rows go to ShowError and the result is false.
        /// Otherwise the result depends on the frmShow confirmation.
        /// </summary>
        private static bool DmIsOverWrite(DataSet ds)
        {
            bool chk = true;
            DataTable ctLoi = null;

            // Scans from the last table back and takes the first match, so when there are several
            // the last "isoverwrite" table wins. The match uses the trimmed, lower-cased name of
            // the first column.
            for (int i = ds.Tables.Count - 1; i >= 0; i--)
            {
                if (ds.Tables[i].Columns.Count > 0 && ds.Tables[i].Columns[0].ToString().Trim().ToLower().Equals("isoverwrite"))
                {
                    ctLoi = ds.Tables[i];
                    break;
                }
            }
            string strFields = "";
            string title = "";
            string proc = Info.PostProc.Trim();
            if (ctLoi != null && ctLoi.Rows.Count > 0)
            {
                switch (ctLoi.Rows[0][0].ToString().Trim())
                {
                    case "FA01":

                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "so_the_ts:100:h=Mã tài sản;ten_ts:250:h=Tên tài sản";
                            title = "Danh sách tài sản đã có trong danh mục tài sản";
                        }
                        else
                        {
                            strFields = "so_the_ts:100:h=Asset code;ten_ts2:250:h=Asset name";
                            title = "List the asset code exists in the list of asset";
                        }
                        break;
                    case "FX01":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_cc_me:100:h=Mã công cụ;ten_cc:250:h=Tên công cụ";
                            title = "Danh sách công cụ đã có trong danh mục công cụ";
                        }
                        else
                        {
                            strFields = "ma_cc_me:100:h=T&S code;ten_cc2:250:h=T&S name";
                            title = "List the T&S code exists in the list of T&S";
                        }
                        break;
                    case "FX02":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_cc_me:100:h=Mã công cụ;ma_bpcc:250:h=Mã bpsd";
                            title = "Danh sách Mã công cụ và mã bpsd đã tồn tại";
                        }
                        else
                        {
                            strFields = "ma_cc_me:100:h=T&S code;ma_bpcc:250:h=Dept code";
                            title = "List the T&S code exists in the list of T&S";
                        }
                        break;
                    case "IN02":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_kho:100:h=Mã kho;ten_kho:250:h=Tên kho";
                            title = "Danh sách mã kho đã có trong danh mục kho";
                        }
                        else
                        {
                            strFields = "ma_kho:100:h=Site code;ten_kho2:250:h=Site name";
                            title = "List the site code exists in the list of site";
                        }
                        break;
                    case "CO02":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_phi:100:h=Mã phí;ten_phi:250:h=Tên phí";
                            title = "Danh sách mã phí đã có trong danh mục phí";
                        }
                        else
                        {
                            strFields = "ma_phi:100:h=Fee code;ten_phi2:250:h=Fee name";
                            title = "List the fee code exists in the list of fee";
                        }
                        break;
                    case "AP02":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_nh:100:h=Mã nhóm khách;ten_nh:250:h=Tên nhóm khách";
                            title = "Danh sách mã nhóm khách đã có trong danh mục phân nhóm khách hàng";
                        }
                        else
                        {
                            strFields = "ma_nh:100:h=Customer group code;ten_nh2:250:h=Customer group name";
                            title = "List the customer group code exists in the list of customer group";
                        }
                        break;
                    case "IN03":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_nh:100:h=Mã nhóm;ten_nh:250:h=Tên nhóm";
                            title = "Danh sách mã nhóm đã có trong danh mục phân nhóm vật tư";
                        }
                        else
                        {
                            strFields = "ma_nh:100:h=Group code;ten_nh2:250:h=Group name";
                            title = "List the group code exists in the list of item group";
                        }
                        break;
                    case "TN01":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_ns:100:h=Mã nhân viên;ten_ns:250:h=Tên nhân viên";
                            title = "Danh sách mã nhân viên đã có trong danh mục nhân viên";
                        }
                        else
                        {
                            strFields = "ma_ns:100:h=Staff ID;ten_ns2:250:h=Staff name";
                            title = "List the staff id exists in the list of staff";
                        }
                        break;
                    case "IN07":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_sp:100:h=Mã sản phẩm;ten_vt:250:h=Tên sản phẩm";
                            title = "Danh sách mã sản phẩm đã có trong danh mục định mức nguyên vật liệu";
                        }
                        else
                        {
                            strFields = "ma_sp:100:h=Product code;ten_vt2:250:h=Product name";
                            title = "List the product code exists in the list of material norms";
                        }
                        break;
                    case "CA01":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_ku:100:h=Mã khế ước;ten_ku:250:h=Tên khế ước";
                            title = "Danh sách mã khế ước đã có trong danh mục khế ước";
                        }
                        else
                        {
                            strFields = "ma_ku:100:h=Loan contract code;ten_ku2:250:h=Loan contract name";
                            title = "List the loan contract code exists in the list of loan contract";
                        }
                        break;
                    case "CO301":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_td:100:h=Mã tự do;ten_td:250:h=Tên tự do";
                            title = "Danh sách mã tự do đã có trong danh mục trường tự do";
                        }
                        else
                        {
                            strFields = "ma_td:100:h=Free code;ten_td2:250:h=Free name";
                            title = "List the free code exists in the list of free";
                        }
                        break;
                    case "AP04":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_vt:100:h=Mã vật tư;ten_vt:250:h=Tên vật tư;nh_kh3:100:h=Nhóm khách 3;ngay_ban:100:h=Ngày hiệu lực:D";
                            title = "Danh sách mã đã có trong danh mục giá bán";
                        }
                        else
                        {
                            strFields = "ma_vt:100:h=Item code;ten_vt:250:h=Item name;nh_kh3:100:h=Cust. group 3;ngay_ban:100:h=Effective date:D";
                            title = "List the code exists in the list of sales price";
                        }
                        break;
                    case "AR07":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_bp:100:h=Mã NVBH;ten_bp:250:h=Tên NVBH";
                            title = "Danh sách mã NVBH đã có trong danh mục NVBH";
                        }
                        else
                        {
                            strFields = "ma_bp:100:h=Salesman code;ten_bp2:250:h=Salesman name";
                            title = "List the salesman code exists in the list of salesman";
                        }
                        break;
                    case "HSPBCP":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            strFields = "ma_ytcp:100:h=Mã thpbcp;so_lsx:100:h=Số lsx thcp;ma_bpht:100:h=Mã bpht thcp";
                            title = "Danh sách mã đã có trong khai báo hệ số phân bổ chi phí";
                        }
                        else
                        {
                            strFields = "ma_ytcp:100:h=Cost factor code;so_lsx:100:h=Manufacturing order;ma_bpht:100:h=Dept. code";
                            title = "List the code exists in the list of sales price";
                        }
                        break;
                    case "GL01":
                        if (StartupBase.M_LAN.Equals("V")) 
                        {
                            strFields = "tk:100:h=Tài khoản;ten_tk:250:h=Tên tài khoản";
                            title = "Danh sách tài khoản đã có trong danh mục tài khoản";
                        }
                        else
                        {
                            strFields = "tk:100:h=Account;ten_tk2:250:h=Account name";
                            title = "List the account exists in the list of account";
                        }
                        break;
                }

                if (ChepDe.Trim().Equals("0"))
                {
                    ShowError(ctLoi, strFields, title);
                    chk= false;
                }
                else
                {
                    // Adds a numeric row-number column in front of the code-specific columns, with
                    // a header that depends on M_LAN.
                    strFields = (StartupBase.M_LAN.Equals("V")?"stt:45:h=Stt:N;": "stt:45:h=No.:N;") + strFields.Trim();
                    // Stops the waiting window from being always on top, so it does not cover the
                    // confirmation window.
                    StartUp.waiting.Topmost = false;
                    frmShow win = new frmShow(ctLoi, title, strFields);
                    if (!isShowAllErr) win.ShowDialog();
                    // isContinute is true only if the user pressed OK.
                    if (win.isContinute)
                    {
                        System.Data.SqlClient.SqlConnection myConnection = new System.Data.SqlClient.SqlConnection(GetConnectionString(500000));
                        myConnection.Open();
                        System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                        // The ";2" suffix calls numbered procedure 2 of the group named by
                        // Info.PostProc. Any "]" in the name is doubled so the name stays inside
                        // the bracketed identifier.
                        cmd.CommandText = "EXEC [" + proc.Replace("]", "]]") + "];2 @user_id, @chep_de, @ma_dvcs";
                        cmd.Parameters.AddWithValue("@user_id", StartUp._User_id);
                        cmd.Parameters.AddWithValue("@chep_de", ChepDe);
                        cmd.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());

                        cmd.Connection = myConnection;
                        // CommandTimeout is in seconds, so 600000 is about a week.
                        cmd.CommandTimeout = 600000;
                        cmd.ExecuteNonQuery();
                        myConnection.Close();
                        
                        chk = true;
                    }
                    
                    else chk = false;
                }
            }
            return chk;
        }
        #endregion
    }
}
