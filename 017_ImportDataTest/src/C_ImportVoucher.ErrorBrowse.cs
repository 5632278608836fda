/*
 * Shows import errors to the user in three ways: it writes error notes into the source Excel
 * workbook, it shows a browse form of error rows with an extra export button and row styling, and
 * it asks whether catalogue records already present may be overwritten.
 * addCommentToExcel_Infragistic splits error rows by their "sheet" value and passes each group,
 * with its worksheet, to GenCommentErrToExcel. It then saves the file and opens it.
 * GenStringBrowseErr builds a column layout from StartUp.tbNoticErr, which ShowBrowseError can use
 * with rows whose "tag", "col2", "col3" and optional "candrilldown" columns are read in
 * DataGrid_Loaded. DmIsOverWrite reads the last result table whose first column is "isoverwrite".
 * Depending on the shared static fields ChepDe and isShowAllErr, it either hands the rows to
 * ShowError or confirms through frmShow and runs a stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using JalroTra.ControlLib;
using ToolBarButton = JalroTra.ToolBarButton;
using Infragistics.Documents.Excel;
using System.Data.SqlClient;

namespace ImportDataTest
{
    internal partial class C_ImportVoucher
    {
        public static string strException = "";
        public static int iErr = 0;
        /// <summary>
        /// When true, DmIsOverWrite does not show the frmShow dialog. frmShow.isContinute then
        /// keeps its initial false, so the overwrite procedure is not run and the import is
        /// reported as not allowed.
        /// </summary>
        public static bool isShowAllErr = true;
        private static string dsMaImexErr = "TNPH,TNCN,TNBAC,TNNVU,TNMNU,TLHP,TLCD,TLCH,TNCH,AP06,AP07";
        private static string ChepDe = "";     

        /// <summary>
        /// Writes error rows into the workbook at path and then hands the path to Process.Start to
        /// open it. Rows go to the worksheet named by their trimmed "sheet" value, or all to the
        /// first worksheet when no named sheet remains. If the file does not exist, nothing is
        /// written, but the process start still runs with that path.
        /// </summary>
        private static void addCommentToExcel_Infragistic(string path, DataTable tbErr)
        {
            FileInfo fileInfo = new FileInfo(path);
            List<string> maSheet = new List<string>();
            if (tbErr.Columns.Contains("sheet"))
            {
                // Yields distinct trimmed names, so rows with sheet values "A", "A " and "B" give
                // ["A", "B"].
                maSheet = tbErr.AsEnumerable().GroupBy(b => b["sheet"].ToString().Trim()).Select(g => g.Key).ToList();
                // Rows with a blank sheet are dropped here. When any named sheet exists, those
                // rows get no note; only when no name remains does the else branch send every row
                // to the first worksheet.
                maSheet = maSheet.Where(x => !String.IsNullOrEmpty(x)).ToList();
            }
            if (fileInfo.Exists)
            {

                // The stream is disposed right after loading, so the workbook stays in memory and
                // Save can write back to the same path. FileShare.ReadWrite lets the load succeed
                // while another process has the file open for writing.
                Workbook workbook;
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))  //tao bien doi tuong va mo file excel luong doc tep o  c#       
                {
                    workbook = Workbook.Load(fs);                                                              //khoi tao bien doc tep len
                }
                if (maSheet.Count > 0)//Nếu error tổng số sheetname>0=> Thêm sheetname vào
                {
                    foreach (string sheetName in maSheet)
                    {
                        // The worksheet is looked up by name, and that name comes from the error
                        // data, so it has to match a sheet in the file.
                        Worksheet worksheet = workbook.Worksheets[sheetName];
                        // Matches on the trimmed "sheet" value, the key the names were collected
                        // by, so every name has rows.
                        DataTable _tn = (tbErr.Select().Where(x => x["sheet"].ToString().Trim().Equals(sheetName)).CopyToDataTable());
                        GenCommentErrToExcel(_tn, worksheet);
                    }
                }
                else
                {
                    Worksheet worksheet = workbook.Worksheets[0];
                    GenCommentErrToExcel(tbErr, worksheet);
                }
                // Overwrites the original file with the annotated workbook before it is opened
                // below.
                workbook.Save(path);
                workbook = null;
            }
            // Disposing proc only releases this process object; the opened program keeps running.
            using (Process proc = new Process())
            {
                proc.StartInfo.FileName = path;
                proc.Start();
            }
        }

        /// <summary>
        /// Builds the ';'-separated field list for the error browse, with one entry per column of
        /// StartUp.tbNoticErr except the last two. Entries are named col1..colN. The first two are
        /// 60 wide and the third is 200 wide, all three with the FL suffix; later ones carry only a
        /// header. Headers read "Trường" when M_LAN is "V" and "Field" otherwise. With 7 columns,
        /// count is 5 and the result is col1:H=Field 1:60:FL;col2:H=Field 2:60:FL;col3:H=Field
        /// 3:200:FL;col4:H=Field 4;col5:H=Field 5.
        /// </summary>
        public static string GenStringBrowseErr()
        {
            string fields = string.Empty;
            // With two or fewer columns, count is zero or negative and the loop adds nothing. The
            // empty result makes ShowBrowseError return without showing a form.
            int count = StartUp.tbNoticErr.Columns.Count - 2;
            for (int i = 0; i < count; i++)
            {
                if (StartupBase.M_LAN.Equals("V"))
                {
                    if (i < 3)
                    {
                        if (i == 0)
                            fields += (string.IsNullOrEmpty(fields) ? string.Empty : ";") + "col" + (i + 1) + ":H=Trường " + (i + 1) + ":60:FL";
                        else if (i == 1)
                            fields += (string.IsNullOrEmpty(fields) ? string.Empty : ";") + "col" + (i + 1) + ":H=Trường " + (i + 1) + ":60:FL";
                        else if (i == 2)
                            fields += (string.IsNullOrEmpty(fields) ? string.Empty : ";") + "col" + (i + 1) + ":H=Trường " + (i + 1) + ":200:FL";
                    }
                    else
                        fields += (string.IsNullOrEmpty(fields) ? string.Empty : ";") + "col" + (i + 1) + ":H=Trường " + (i + 1);
                }
                else {
                    if (i < 3)
                    {
                        if (i == 0)
                            fields += (string.IsNullOrEmpty(fields) ? string.Empty : ";") + "col" + (i + 1) + ":H=Field " + (i + 1) + ":60:FL";
                        else if (i == 1)
                            fields += (string.IsNullOrEmpty(fields) ? string.Empty : ";") + "col" + (i + 1) + ":H=Field " + (i + 1) + ":60:FL";
                        else if (i == 2)
                            fields += (string.IsNullOrEmpty(fields) ? string.Empty : ";") + "col" + (i + 1) + ":H=Field " + (i + 1) + ":200:FL";
                    }
                    else
                        fields += (string.IsNullOrEmpty(fields) ? string.Empty : ";") + "col" + (i + 1) + ":H=Field " + (i + 1);
                }
            }
            return fields;
        }

        /// <summary>
        /// Closes the waiting window first, even when fields is empty and the method returns early.
        /// Otherwise it shows data modally in a browse form laid out by fields. After each toolbar
        /// item named "btnExport" in the "tbReport" toolbar, it inserts a "btnExportErr" button
        /// whose Tag holds obj for the click handler.
        /// </summary>
        public static void ShowBrowseError(DataTable data, string fields, string title, string[] obj)
        {
            if (StartUp.waiting != null)
                StartUp.waiting.Close();
            if (string.IsNullOrEmpty(fields)) return;
            var oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, data.DefaultView, fields);
            oBrowse.frmBrw.Title = title.Cat_Dau();
            ToolBar _toolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;

            if (_toolBar != null)
            {
                // Items.Count is read again on each pass, so the inserted button is visited next.
                // Its name is "btnExportErr", so it does not match and no second button is added.
                for (int i = 0; i < _toolBar.Items.Count; i++)
                {
                    ToolBarButton _tbBarButton = _toolBar.Items[i] as ToolBarButton;
                    if (_tbBarButton.Name.Equals("btnExport"))
                    {
                        ToolBarButton _tbBarButtonEx = new ToolBarButton();
                        _tbBarButtonEx.Name = "btnExportErr";
                        _tbBarButtonEx.ImagePath = @"Images\Export.png";
                        _tbBarButtonEx.Text = ("Kết xuất dữ liệu gốc");
                        _tbBarButtonEx.Text2 = ("Export original data");
                        _tbBarButtonEx.BorderBrush = null;
                        _tbBarButtonEx.Tag = obj;
                        _tbBarButtonEx.Click += _btnExportErr_Click;
                        _toolBar.Items.Insert(i + 1, _tbBarButtonEx);
                    }
                }
            }
            
            // Styling is attached on Loaded because records and their presenters only exist once
            // the grid is loaded.
            oBrowse.DataGrid.Loaded += DataGrid_Loaded;

            oBrowse.frmBrw.LanguageID = "WelroTorCt_4";
            // Queued at Background priority so the language switch runs after the form is built,
            // once ShowDialog starts the message loop.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() => { oBrowse.frmBrw.ChangeLanguage(StartupBase.M_LAN); }));

            oBrowse.ShowDialog();
        }
        /// <summary>
        /// Reads back the string array that ShowBrowseError stored in the button's Tag and passes
        /// it to ExportExcelNoticeErr.
        /// </summary>
        private static void _btnExportErr_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as ToolBarButton;
            var obj = button.Tag as string[];

            ExportExcelNoticeErr(obj);
        }
        /// <summary>
        /// Attaches styling that reruns whenever the records in view change, because presenters
        /// exist only for shown records. Rows with tag "0" are bold, and if such a row has an empty
        /// col2, its col3 cell gets its own value as a tooltip. Other rows are normal weight; if
        /// the table has a candrilldown column, its value is split on ';' and the text after ':' in
        /// each part names a cell that gets link styling. For example, "a:col4;b:col6" styles col4
        /// and col6. The handler then detaches itself from Loaded so a reload does not attach the
        /// styling again.
        /// </summary>
        private static void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;

            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int index = 0; index < grid.Records.Count; index++)
                {
                    var dataRecord = grid.Records[index] as DataRecord;
                    if (dataRecord != null)
                    {
                        // Records without a presenter are skipped; they get styled on a later
                        // RecordsInViewChanged when they scroll into view.
                        var presenter = RecordPresenter.FromRecord(dataRecord);
                        if (presenter != null)
                            if (dataRecord.RecordType == RecordType.DataRecord)
                                if ((dataRecord.DataItem as DataRowView)["tag"].ToString().Equals("0"))
                                {
                                    presenter.FontWeight = FontWeights.Bold;
                                    if ((dataRecord.DataItem as DataRowView)["tag"].ToString().Equals("0") && string.IsNullOrEmpty((dataRecord.DataItem as DataRowView)["col2"].ToString().Trim()))
                                    {
                                        foreach (Cell cell in dataRecord.Cells)
                                        {
                                            if (cell.Field.Name.Equals("col3"))
                                            {
                                                var _cell = CellValuePresenter.FromCell(cell);

                                                // The tooltip lets the full col3 text be read on
                                                // hover.
                                                _cell.ToolTip = _cell.Value;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    presenter.FontWeight = FontWeights.Normal;
                                    var _item = dataRecord.DataItem as DataRowView;
                                    if (_item.DataView.Table.Columns.Contains("candrilldown"))
                                    {
                                        var val = _item["candrilldown"].ToString().Trim();
                                        if (!string.IsNullOrEmpty(val))
                                        {
                                            var _fields = val.Split(';');
                                            foreach (var _field in _fields)
                                                foreach (Cell cell in dataRecord.Cells)
                                                {
                                                    // Each ';' part must contain a ':'; only the text
                                                    // after the first ':' is compared with the cell's
                                                    // field name.
                                                    if (cell.Field.Name.Equals(_field.Split(':')[1]))
                                                        cell.EditorStyle = BrowseHelper.GetLinkPadCellStyle(cell.Field.Name);
                                                }
                                        }
                                    }
                                }
                    }
                }
            };
            // Queued at ApplicationIdle so these settings are applied after the grid finishes
            // loading. They allow records to be pinned to the top and filtered.
            grid.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    grid.FieldLayoutSettings.AllowRecordFixing = Infragistics.Windows.DataPresenter.AllowRecordFixing.Top;
                    grid.FieldSettings.AllowRecordFiltering = true;
                }),
                DispatcherPriority.ApplicationIdle);

            ((BasicGridView)sender).Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Decides whether the import may go on when it found records already in a catalogue. With
        /// no "isoverwrite" table, or one without rows, it returns true. Otherwise the first cell
        /// of row 0 selects the stored procedure name, browse columns and title in the current
        /// language; a code not listed leaves all three empty. The whole table is then shown,
        /// either through ShowError or through the frmShow confirmation.
        /// </summary>
        private static bool DmIsOverWrite(DataSet ds)
        {
            bool IsIMPORT = true;
            DataTable dt = null;
            // Scans from the last table backwards, so when several tables match, the last one is
            // used.
            for (int i = ds.Tables.Count - 1; i >= 0; i--)
            {
                if (ds.Tables[i].Columns.Count > 0 && ds.Tables[i].Columns[0].ToString().Trim().ToLower().Equals("isoverwrite"))
                {
                    dt = ds.Tables[i];
                    break;
                }
            }
            string columnName = "", fieldName = "", strStoreName = "";
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow _dr = dt.Rows[0];
                switch (_dr[0].ToString().Trim())
                {
                    case "FA01":
                        strStoreName = "ImportDataTestts";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "so_the_ts:100:h=Mã tài sản;ten_ts:250:h=Tên tài sản";
                            fieldName = "Danh sách tài sản đã có trong danh mục tài sản";
                        }
                        else
                        {
                            columnName = "so_the_ts:100:h=Asset code;ten_ts2:250:h=Asset name";
                            fieldName = "List the asset code exists in the list of asset";
                        }
                        break;
                    case "FX01":
                        strStoreName = "ImportDataTestcc";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_cc_me:100:h=Mã công cụ;ten_cc:250:h=Tên công cụ";
                            fieldName = "Danh sách công cụ đã có trong danh mục công cụ";
                        }
                        else
                        {
                            columnName = "ma_cc_me:100:h=T&S code;ten_cc2:250:h=T&S name";
                            fieldName = "List the T&S code exists in the list of T&S";
                        }
                        break;
                    case "IN02":
                        strStoreName = "ImportDataTestkho";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_kho:100:h=Mã kho;ten_kho:250:h=Tên kho";
                            fieldName = "Danh sách mã kho đã có trong danh mục kho";
                        }
                        else
                        {
                            columnName = "ma_kho:100:h=Site code;ten_kho2:250:h=Site name";
                            fieldName = "List the site code exists in the list of site";
                        }
                        break;
                    case "CO02":
                        strStoreName = "ImportDataTestphi";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_phi:100:h=Mã phí;ten_phi:250:h=Tên phí";
                            fieldName = "Danh sách mã phí đã có trong danh mục phí";
                        }
                        else
                        {
                            columnName = "ma_phi:100:h=Fee code;ten_phi2:250:h=Fee name";
                            fieldName = "List the fee code exists in the list of fee";
                        }
                        break;
                    case "AP02":
                        strStoreName = "ImportDataTestnhkh";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_nh:100:h=Mã nhóm khách;ten_nh:250:h=Tên nhóm khách";
                            fieldName = "Danh sách mã nhóm khách đã có trong danh mục phân nhóm khách hàng";
                        }
                        else
                        {
                            columnName = "ma_nh:100:h=Customer group code;ten_nh2:250:h=Customer group name";
                            fieldName = "List the customer group code exists in the list of customer group";
                        }
                        break;
                    case "IN03":
                        strStoreName = "ImportDataTestnhvt";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_nh:100:h=Mã nhóm;ten_nh:250:h=Tên nhóm";
                            fieldName = "Danh sách mã nhóm đã có trong danh mục phân nhóm vật tư";
                        }
                        else
                        {
                            columnName = "ma_nh:100:h=Group code;ten_nh2:250:h=Group name";
                            fieldName = "List the group code exists in the list of item group";
                        }
                        break;
                    case "TN01":
                        strStoreName = "ImportDataTestns";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_ns:100:h=Mã nhân viên;ten_ns:250:h=Tên nhân viên";
                            fieldName = "Danh sách mã nhân viên đã có trong danh mục nhân viên";
                        }
                        else
                        {
                            columnName = "ma_ns:100:h=Staff ID;ten_ns2:250:h=Staff name";
                            fieldName = "List the staff id exists in the list of staff";
                        }
                        break;
                    case "IN07":
                        strStoreName = "ImportDataTestnvl";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_sp:100:h=Mã sản phẩm;ten_vt:250:h=Tên sản phẩm";
                            fieldName = "Danh sách mã sản phẩm đã có trong danh mục định mức nguyên vật liệu";
                        }
                        else
                        {
                            columnName = "ma_sp:100:h=Product code;ten_vt2:250:h=Product name";
                            fieldName = "List the product code exists in the list of material norms";
                        }
                        break;
                    case "CA01":
                        strStoreName = "ImportDataTestKU";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_ku:100:h=Mã khế ước;ten_ku:250:h=Tên khế ước";
                            fieldName = "Danh sách mã khế ước đã có trong danh mục khế ước";
                        }
                        else
                        {
                            columnName = "ma_ku:100:h=Loan contract code;ten_ku2:250:h=Loan contract name";
                            fieldName = "List the loan contract code exists in the list of loan contract";
                        }
                        break;
                    case "CO301":
                        strStoreName = "ImportDataTesttd";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_td:100:h=Mã tự do;ten_td:250:h=Tên tự do";
                            fieldName = "Danh sách mã tự do đã có trong danh mục trường tự do";
                        }
                        else
                        {
                            columnName = "ma_td:100:h=Free code;ten_td2:250:h=Free name";
                            fieldName = "List the free code exists in the list of free";
                        }
                        break;
                    case "AP04":
                        strStoreName = "ImportDataTestgia";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_vt:100:h=Mã vật tư;ten_vt:250:h=Tên vật tư;nh_kh3:100:h=Nhóm khách 3;ngay_ban:100:h=Ngày hiệu lực:D";
                            fieldName = "Danh sách mã đã có trong danh mục giá bán";
                        }
                        else
                        {
                            columnName = "ma_vt:100:h=Item code;ten_vt:250:h=Item name;nh_kh3:100:h=Cust. group 3;ngay_ban:100:h=Effective date:D";
                            fieldName = "List the code exists in the list of sales price";
                        }
                        break;
                    case "AR07":
                        strStoreName = "ImportDataTestBP";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_bp:100:h=Mã NVBH;ten_bp:250:h=Tên NVBH";
                            fieldName = "Danh sách mã NVBH đã có trong danh mục NVBH";
                        }
                        else
                        {
                            columnName = "ma_bp:100:h=Salesman code;ten_bp2:250:h=Salesman name";
                            fieldName = "List the salesman code exists in the list of salesman";
                        }
                        break;
                    case "HSPBCP":
                        strStoreName = "ImportDataTesthscp";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "ma_ytcp:100:h=Mã thpbcp;so_lsx:100:h=Số lsx thcp;ma_bpht:100:h=Mã bpht thcp";
                            fieldName = "Danh sách mã đã có trong khai báo hệ số phân bổ chi phí";
                        }
                        else
                        {
                            columnName = "ma_ytcp:100:h=Cost factor code;so_lsx:100:h=Manufacturing order;ma_bpht:100:h=Dept. code";
                            fieldName = "List the code exists in the list of sales price";
                        }
                        break;
                    case "GL01":
                        strStoreName = "ImportDataTesttk0";
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            columnName = "tk0:100:h=Tài khoản;ten_tk0:250:h=Tên tài khoản";
                            fieldName = "Danh sách tài khoản đã có trong danh mục tài khoản";
                        }
                        else
                        {
                            columnName = "tk0:100:h=Account;ten_tk02:250:h=Account name";
                            fieldName = "List the account exists in the list of account";
                        }
                        break;
                }

                // ChepDe "0" lists the existing records as errors and blocks the import without
                // asking.
                if ((ChepDe.Trim().Equals("0")))
                {
                    ShowError(dt, columnName, fieldName);
                    IsIMPORT = false;
                }
                else
                {
                    // Prepends a numeric row-number column. For FA01 in English the layout becomes
                    // stt:45:h=No.:N;so_the_ts:100:h=Asset code;ten_ts2:250:h=Asset name.
                    columnName = (StartupBase.M_LAN.Equals("V") ? "stt:45:h=Stt:N;" : "stt:45:h=No.:N;") + columnName.Trim();
                    // Turning off Topmost on the waiting window lets the confirmation dialog
                    // appear above it.
                    StartUp.waiting.Topmost = false;
                    frmShow f = new frmShow(dt, fieldName, columnName);
                    if (!isShowAllErr)
                        f.ShowDialog();
                    // isContinute is true only after the user pressed OK, which hides the form
                    // rather than closing it.
                    if (f.isContinute)
                    {
                        SqlConnection con = new SqlConnection(GetConnectionString(500000));
                        con.Open();
                        SqlCommand cmd = new SqlCommand();
                        // The ";2" suffix runs numbered procedure 2 of the SQL Server procedure
                        // group named by strStoreName. It is passed the current user, ChepDe and
                        // the unit code.
                        cmd.CommandText = "EXEC [" + strStoreName.Trim() + "];2 @user_id, @chep_de, @ma_dvcs";
                        cmd.Parameters.AddWithValue("@user_id", StartUp._User_id);
                        cmd.Parameters.AddWithValue("@chep_de", ChepDe);
                        cmd.Parameters.AddWithValue("@ma_dvcs", StartupBase.SysObj.M_ma_dvcs.Trim());
                        cmd.Connection = con;
                        cmd.CommandTimeout = 600000;
                        cmd.ExecuteNonQuery();
                        con.Close();
                        IsIMPORT = true;
                    }
                    else
                        IsIMPORT = false;
                }
            }
            // True when no existing records were reported or the overwrite procedure ran; false
            // when the rows were listed as errors or the user did not confirm.
            return IsIMPORT;
        }
    }    
}
