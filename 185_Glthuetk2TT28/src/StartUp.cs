/*
 * Runs a period tax report screen. It reads system options and registration info, asks for the
 * periods and unit in a filter dialog bound to a one-row Filter table, runs the stored procedure
 * named in the command definition row, and shows the result in a FormBrowse grid. The grid, the
 * reusable query command and the result table are shared static state. The key handlers reuse that
 * state: F3 edits one row and writes it to Ctthuetk2tt28, F4 opens the export form, F5 reloads
 * only tagged rows, F7 previews the report and Ctrl+R reloads everything. Show must finish
 * building this state before any handler can work.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Media;
using System.Linq;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using System.Diagnostics;
using SmErrorLib;

namespace Glthuetk2TT28
{
    /// <summary>
    /// Maps a stored kind code to a bool. Null or DBNull gives false, a value whose trimmed text is
    /// "2" gives false, and anything else gives true; for example " 2 " gives false and "1" gives
    /// true.
    /// </summary>
    [System.Windows.Data.ValueConversionAttribute(typeof(string), typeof(bool))]
    class KindConvrter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value is DBNull)
                return false;
            return value.ToString().Trim() != "2";
        }

        /// <summary>
        /// Null or DBNull becomes "0"; any other value is returned as its ToString text, so a bound
        /// true comes back as "True".
        /// </summary>
        public object ConvertBack(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value is DBNull) return "0";
            return value.ToString();
        }
    }

    /// <summary>
    /// Entry point of the report. Run calls Show, which blocks on the modal browse window and then
    /// ends the process, so all handlers below run while that window is open.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the procedure's result tables. After the first load the Filter table is added to
        /// it, and each reload replaces the whole dataset with the new result.
        /// </summary>
        static DataSet dsGlthuetk2tt28;
        //Đối tượng báo cáo
        static DataRow drCommandInfo = null;
        /// <summary>
        /// Created in Show; every grid and key handler dereferences it.
        /// </summary>
        LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        static DataTable dtInfo = null;
        /// <summary>
        /// Danh sách bảng kê (để sử dụng tích hợp)
        /// </summary>
        public static DataTable dtGlthuetk2tt28 = null;
        /// <summary>
        /// Holds a single row of ky1, nam1, ky2, nam2 and mau_bc, which the filter dialog edits in
        /// place. Show recreates it, so the initializer value is replaced.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// Loại tiền giao dịch
        /// </summary>
        public static string Ma_nt0 = "VND";
        /// <summary>
        /// Số lần bổ sung bản kê (định nghĩa lại ý nghĩa sử dụng)
        /// </summary>
        public static int nLanbosung = 0;
        static SqlCommand cmdQuery = null;
        /// <summary>
        /// Company details that are copied into the single dtInfo row used as the report header.
        /// </summary>
        static private string M_MST = "";
        /// <summary>
        /// If the registration lookup in Show fails, these two address defaults stay in place.
        /// </summary>
        static private string M_DIA_CHI = "Liên hệ với Lumora để biết thêm chi tiết";
        static private string M_DIA_CHI2 = "Liên hệ với Lumora để biết thêm chi tiết";
        static private string M_TINH_THANH = "";
        static private string M_QUAN_HUYEN = "";
        static private string M_PHONE = "";
        static private string M_FAX = "";
        static private string M_EMAIL = "";
        /// <summary>
        /// Loaded in Show from system option K_XML and exposed publicly.
        /// </summary>
        public static string K_XML = "";

        /// <summary>
        /// Browse definition split on '|'. Element 0 is passed to FormBrowse as the column
        /// template.
        /// </summary>
        static private string[] sFieldArrays;
        /// <summary>
        /// Namespace is set before Show runs.
        /// </summary>
        public override void Run()
        {
            Namespace = "Glthuetk2TT28";
            Show(Menu_Id);
        }

        /// <summary>
        /// Second '|' segment of Vbrowse1 or Ebrowse1, chosen by language. That column must contain
        /// at least one '|', or the [1] index throws.
        /// </summary>
        public static string TemplateFields { get; set; }
        /// <summary>
        /// Chooses between the browse1 and browse2 definitions; Show resets it to 0 before using
        /// it.
        /// </summary>
        private int nmau_bc = 0;

        private void Show(string id)
        {
            // Every later step reads columns from this command definition row, including
            // store_proc, Vbrowse1, Title, Bar and rep_file.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            if (M_LAN == "V")
                TemplateFields = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray())[1];
            else
                TemplateFields = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray())[1];

            // Taken from system variable M_NGAY_KY1 and kept in the public static M_ngay_ct0.
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));

            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            string ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            M_MST = SysObj.GetOption("M_MA_THUE").ToString();

            try
            {
                // Rows 5 and 6 of the registration info supply the two address lines. Any failure,
                // such as fewer rows, is swallowed and the defaults stay.
                DataTable dtb = SysObj.GetRegInfo();

                M_DIA_CHI = dtb.Rows[5]["content"].ToString();
                M_DIA_CHI2 = dtb.Rows[6]["content"].ToString();
            }
            catch (Exception) { }

            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = SysObj.GetOption("M_PHONE").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();

            K_XML = SysObj.GetOption("K_XML").ToString();

            // The Ip_ option strings are read as strings and exposed as public statics.
            Ip_gia = (string)SysObj.GetOption("M_IP_GIA");
            Ip_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
            Ip_tien = (string)SysObj.GetOption("M_IP_TIEN");
            Ip_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
            Ip_sl = (string)SysObj.GetOption("M_IP_SL");

            // Without a command definition no dialog or grid is shown.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            //Khai báo dòng ngày báo cáo
            dtInfo = new DataTable("tblInfo");
            // One header row for the report. The column order here must match the object array
            // added later in Show.
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("StartDate", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("EndDate", typeof(DateTime)));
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

            dtFilter = new DataTable("Filter");

            // The filter columns are typed int, so the (int) casts that read them back after the
            // dialog succeed.
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("nam2", typeof(int));
            dtFilter.Columns.Add("mau_bc", typeof(int));

            int ky1, ky2;
            ky1 = ky2 = 1;
            // Both dates default to the first day of the current month.
            DateTime startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime endDate = startDate;
            try
            {
                // Tháng lập báo cáo
                object month1 = SysObj.GetSysVar("M_THANG1");
                object month2 = SysObj.GetSysVar("M_THANG2");

                // An empty system variable falls back to the current month. For example, M_THANG1
                // "3" with an empty M_THANG2 gives ky1 = 3 and ky2 = current month. A non-numeric
                // value throws; the error is logged and the month values assigned so far are kept.
                ky1 = month1.ToString() != "" ? Convert.ToInt16(month1) : DateTime.Now.Month;
                ky2 = month2.ToString() != "" ? Convert.ToInt16(month2) : DateTime.Now.Month;
                startDate = new DateTime(DateTime.Now.Year, ky1, 1);
                endDate = new DateTime(DateTime.Now.Year, ky2, 1);
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }


            // Seeds the dialog with both years set to the current year and mau_bc set to 1.
            dtFilter.Rows.Add(new object[] { ky1, DateTime.Now.Year, ky2, DateTime.Now.Year, 1 });
            Glthuetk2TT28Loc frmLoc = new Glthuetk2TT28Loc();
            frmLoc.DisplayLanguage = M_LAN;
            frmLoc.DataContext = dtFilter;
            frmLoc.BindingSysObj = SysObj;
            frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V") frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            LorlaNor.SysFunc.LoadIcon(frmLoc);
            // Closing or cancelling the filter dialog ends the whole process.
            if (!(bool)frmLoc.ShowDialog()) { Environment.Exit(0); return; }

            // The periods and years are read back from the row the dialog edited.
            Ky1 = (int)dtFilter.Rows[0]["ky1"];
            Nam1 = (int)dtFilter.Rows[0]["nam2"];
            Ky2 = (int)dtFilter.Rows[0]["ky2"];
            Nam2 = (int)dtFilter.Rows[0]["nam2"];

            // The first load sends "*" as @ReCall. F5 later sends a comma list of recno values,
            // and Ctrl+R sends "*" again.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@ReCall", SqlDbType.VarChar).Value = "*";
            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = frmLoc.txtMaDVCS.Text.Trim();
            // @Advance is sent only when the advanced filter is non-empty and contains no "1=1";
            // otherwise the parameter is left out of the call.
            if (frmLoc.AdvanceFilter != null && frmLoc.AdvanceFilter.Length > 0 && frmLoc.AdvanceFilter.IndexOf("1=1") == -1)
            {
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = frmLoc.AdvanceFilter;
            }

            dsGlthuetk2tt28 = SysObj.ExcuteReader(cmdQuery);

            // A null result or a result with no tables stops here, before the grid exists.
            if (dsGlthuetk2tt28 == null || dsGlthuetk2tt28.Tables.Count == 0)
            {
                // With no data, the application shuts down unless it runs inside the ZalnoVel
                // host. There the method only returns, so the host keeps running.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) System.Windows.Application.Current.Shutdown(0);
                return;
            }
            // The first result table feeds the grid, and the Filter table is attached so the
            // dataset also carries the chosen periods.
            dtGlthuetk2tt28 = dsGlthuetk2tt28.Tables[0];
            dsGlthuetk2tt28.Tables.Add(dtFilter);

            // ngay_ct0 is the 1st day of month Ky2 of Nam2. The report range runs from the start
            // of period Ky1/Nam1 to the end of period Ky2/Nam2.
            DateTime ngay_ct0 = new DateTime(Nam2, Ky2, 1);
            startDate = LorlaNor.NgayTC.StartOfPeriod(Nam1, Ky1);
            endDate = LorlaNor.NgayTC.EndOfPeriod(Nam2, Ky2);

            // Uses nLanbosung's value at this moment for bosunglan, in the same order as the
            // dtInfo columns.
            dtInfo.Rows.Add(new object[] { ngay_ct0, startDate, endDate, ten_gd, ten_ktt, nLanbosung, M_MST,
                M_DIA_CHI, M_DIA_CHI2, M_TINH_THANH,
                M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL});


            // nmau_bc is 0 at this point, so the browse1 definition of the current language is the
            // one used.
            nmau_bc = 0;
            if (M_LAN == "V")
            {
                if (nmau_bc == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            }
            else
            {
                if (nmau_bc == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            }

            string templateFields = sFieldArrays[0];

            // The grid binds to the table's DefaultView. Reloads rebind DataSource to the new
            // table's view rather than changing this one.
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtGlthuetk2tt28.DefaultView, templateFields);
            oBrowse.F3 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
            oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            // Handles Ctrl+A, Ctrl+U and Space for tagging rows.
            oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
            oBrowse.DataGrid.Loaded += DataGrid_Loaded;



            // The toolbar is looked up by name. When found, the export button is inserted at index
            // 2, which moves the old item 2 to index 3, and that item is relabelled. This needs at
            // least two items before the insert and a ToolBarButton at index 3.
            object tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");

            if (tb != null)
            {
                var tbreport = tb as System.Windows.Controls.ToolBar;
                var exportXml = new ToolBarButton()
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnF4",
                    Text = "Xuất XML",
                    ToolTip = "F4",
                    ImagePath = "Images\\AddNew.png"
                };
                exportXml.Click += exportXml_Click;
                tbreport.Items.Insert(2, exportXml);

                (tbreport.Items[3] as ToolBarButton).Text = "Tính";

            }




            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "Glthuetk2TT28Browse";
            // Modal; when the window closes, the next line ends the process.
            oBrowse.ShowDialog();
            Environment.Exit(0);
        }

        /// <summary>
        /// Ctrl+R reloads every row with "*". It remembers the active index and restores it only if
        /// it is still in range; for example, index 5 with 3 new records leaves the default
        /// selection.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int oldIndex = 0;
            if (oBrowse.DataGrid.ActiveRecord != null)
            {
                oldIndex = oBrowse.DataGrid.ActiveRecord.Index;
            }

            cmdQuery.Parameters["@ReCall"].Value = "*";

            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            // When the new result is null, the grid keeps showing the old data.
            if (dsGlthuetk2tt28 != null && ds != null)
            {
                dsGlthuetk2tt28 = ds;
                dtGlthuetk2tt28 = dsGlthuetk2tt28.Tables[0];

                oBrowse.DataGrid.DataSource = dtGlthuetk2tt28.DefaultView;
                if (oldIndex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oldIndex];
                // Summary definitions are cleared first, so UpdateSumaryFields rebuilds them from
                // an empty list.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                oBrowse.UpdateSumaryFields();
                return;
            }
        }


        /// <summary>
        /// The toolbar button reuses the F4 handler with null arguments.
        /// </summary>
        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Opens the F4 form modally, titled from Bar, or from Bar2 when the language is not "V".
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk2TT28F4 f4 = new Glthuetk2TT28F4();
            if (M_LAN == "V")
                f4.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                f4.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            (f4 as Form).ShowDialog();
        }

        /// <summary>
        /// Attaches, once, a handler that sets bold on rows whose "bold" text is "1" and normal
        /// weight on the rest. Records without a presenter are skipped. The handler removes itself
        /// from Loaded so later Loaded events do not stack more handlers.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = sender as BasicGridView;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (Int32 i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        RecordPresenter rdPre = RecordPresenter.FromRecord(record);

                        if (rdPre != null && record.RecordType == RecordType.DataRecord)
                            if (((record.DataItem as DataRowView)["bold"].ToString()).Equals("1"))
                                rdPre.FontWeight = FontWeights.Bold;
                            else
                                rdPre.FontWeight = FontWeights.Normal;
                    }
                }
            };
            grid.Loaded -= DataGrid_Loaded;
        }

        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
        }

        /// <summary>
        /// Edits a detached copy of the active row. The table schema is cloned and the row's values
        /// are copied in. In English the chi_tieu2 text replaces chi_tieu, so that text is what
        /// gets saved.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {

            if (oBrowse.ActiveRecord == null) return;
            DataRecord odr = oBrowse.ActiveRecord as DataRecord;

            DataTable tbEdit = dtGlthuetk2tt28.Clone();
            tbEdit.Rows.Add(((DataRowView)odr.DataItem).Row.ItemArray);

            Glthuetk2TT28F3 f3 = new Glthuetk2TT28F3();

            if (M_LAN != "V")
            {
                f3.Title = "Edit";
                tbEdit.Rows[0]["chi_tieu"] = tbEdit.Rows[0]["chi_tieu2"];
            }
            f3.DataContext = tbEdit;

            // Cancel leaves both the database and the grid row unchanged.
            if ((bool)f3.ShowDialog() == false) return;

            // The database is written before the grid row is overwritten, so a failing update
            // leaves the grid showing the old values.
            UpdateTax(tbEdit.Rows[0]);
            ((DataRowView)odr.DataItem).Row.ItemArray = tbEdit.Rows[0].ItemArray;
        }

        /// <summary>
        /// Saves one edited row. Null or DBNull amounts are written as 0. The target row is matched
        /// by the closing period Nam2/Ky2 plus stt and ma_so. The thread culture is switched to
        /// en-US around the command and restored afterwards.
        /// </summary>
        private void UpdateTax(DataRow dataRow)
        {
            //Do nuber format phụ thuộc vào đinh dạng máy.

            System.Globalization.CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

            object chi_tieu = dataRow["chi_tieu"];
            object ds = dataRow["ds"];
            object ds_nt = dataRow["ds_nt"];
            object thue = dataRow["thue"];
            object thue_nt = dataRow["thue_nt"];
            object stt = dataRow["stt"];
            object ma_so = dataRow["ma_so"];

            if (ds == null || ds is DBNull)
                ds = 0;
            if (ds_nt == null || ds_nt is DBNull)
                ds_nt = 0;
            if (thue == null || thue is DBNull)
                thue = 0;
            if (thue_nt == null || thue_nt is DBNull)
                thue_nt = 0;
            SqlCommand cmd = new SqlCommand("UPDATE Ctthuetk2tt28 SET " +
            "chi_tieu = @chi_tieu, ds = @ds, ds_nt = @ds_nt, thue = @thue, thue_nt = @thue_nt " +
            "WHERE nam = @nam AND ky = @ky AND stt = @stt AND ma_so = @ma_so");
            cmd.Parameters.AddWithValue("@chi_tieu", Convert.ToString(chi_tieu));
            cmd.Parameters.AddWithValue("@ds", ds);
            cmd.Parameters.AddWithValue("@ds_nt", ds_nt);
            cmd.Parameters.AddWithValue("@thue", thue);
            cmd.Parameters.AddWithValue("@thue_nt", thue_nt);
            cmd.Parameters.AddWithValue("@nam", Nam2);
            cmd.Parameters.AddWithValue("@ky", Ky2);
            // A null stt is sent as DBNull.Value.
            cmd.Parameters.AddWithValue("@stt", stt ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@ma_so", Convert.ToString(ma_so));

            SysObj.ExcuteNonQuery(cmd);

            // Khôi phục lại cấu hình dạng số trên máy tính khách hàng
            Thread.CurrentThread.CurrentCulture = currentCulture;
        }

        /// <summary>
        /// Ctrl with no other modifier plus A tags every row, and plus U untags them. Space with no
        /// modifier toggles the active row's tag. The event is not marked handled.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            else if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
            {
                SelectEntry();
            }
        }

        /// <summary>
        /// Builds the report dataset: first a copy of dtInfo, then the rows of the grid's current
        /// view. DSCopyWithFilter receives the dataset by ref with the name TableTT28, and the
        /// rep_file report is previewed with it.
        /// </summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            var RpManager = new SmReport.ReportManager(SysObj, drCommandInfo["rep_file"].ToString());

            DataSet dsRp = new DataSet();
            dsRp.Tables.Add(dtInfo.Copy());
            dsRp.Tables.Add(dtGlthuetk2tt28.DefaultView.ToTable());

            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsRp, "TableTT28");
            RpManager.Preview(dsRp);
        }

        //Refresh
        private void oBrowse_F5(object sender, System.EventArgs e)
        {
            // Commits any pending cell edit and the active record, so a tag just clicked is in the
            // DataTable before Select runs.
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            // Only rows whose tag is true are selected; a null tag does not match.
            DataRow[] selectedDataRow = dtGlthuetk2tt28.Select("tag = true");

            // With nothing tagged, no query runs and the last record is activated.
            if (!selectedDataRow.Any())
            {
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];

                return;
            }
            string recall = "";
            foreach (DataRow dr in selectedDataRow)
            {
                // recno must be a long. Each value is formatted to at least three digits and
                // comma-prefixed; recno 7 and 12 give ",007,012".
                recall += "," + ((long)dr["recno"]).ToString("000");
            }

            // Drops the leading comma. At least one row is tagged here, so the string is never
            // empty.
            recall = recall.Substring(1);

            cmdQuery.Parameters["@ReCall"].Value = recall;

            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (dsGlthuetk2tt28 != null && ds != null)
            {
                dsGlthuetk2tt28 = ds;
                dtGlthuetk2tt28 = dsGlthuetk2tt28.Tables[0];
                oBrowse.DataGrid.DataSource = dtGlthuetk2tt28.DefaultView;
                // After a reload the last record is activated, not the previously active one.
                if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }
            else
            {
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
            }
        }

        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Turns the tag field into an editable bool checkbox. The first field layout must
            // contain a "tag" field.
            Field fTag = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            fTag.Settings.EditAsType = typeof(bool);
            fTag.Settings.EditorType = typeof(XamCheckEditor);
            fTag.Settings.AllowEdit = true;
        }

        /// <summary>
        /// Toggles the active data row's tag. A null or DBNull tag becomes false, not true, so the
        /// first press on an empty tag leaves it unticked.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord dr = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dr == null || dr.RecordType != RecordType.DataRecord) return;
            Cell cell = dr.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull) cell.Value = false;
            else
                cell.Value = !(Boolean)cell.Value;
        }

        /// <summary>
        /// Sets the tag on every record and commits each through EndEditMode and Update, so
        /// dtGlthuetk2tt28 sees the values. Every record must be a DataRecord, because the cast
        /// result is dereferenced.
        /// </summary>
        private void SelectAll(Boolean tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord dr = oBrowse.DataGrid.Records[i] as DataRecord;
                dr.Cells["tag"].Value = tag;
                dr.Cells["tag"].EndEditMode();
                dr.Update();
            }
        }

        //
        // Some static properties
        //
        public static int Nam1; public static int Ky1;
        /// <summary>
        /// Set from the filter row after the dialog. Nam2 and Ky2 also key the database update in
        /// UpdateTax.
        /// </summary>
        public static int Nam2; public static int Ky2;
        static public DateTime M_ngay_ct0;

        public static string Ip_gia;
        public static string Ip_gia_nt;
        public static string Ip_tien;
        public static string Ip_tien_nt;
        public static string Ip_sl;

        #region Other properties
        /// <summary>
        /// Custom caption text
        /// </summary>
        public static string FcCaption
        {
            // Any M_LAN other than "V" gets the English caption.
            get
            {
                //Multi language caption
                if (M_LAN == "V")
                    return "Ngoại tệ";
                else return "Fc";
            }
        }

        /// <summary>
        /// Custom report type caption text
        /// </summary>
        public static string ReportTypeCaption
        {
            // Includes the transaction currency; with Ma_nt0 "VND" the English text is "Report
            // form VND/Fc".
            get
            {
                // Multi language caption
                if (M_LAN == "V")
                    return @"Mẫu " + Ma_nt0 + "/Ngoại tệ";
                else
                    return @"Report form " + Ma_nt0 + "/Fc";
            }
        }

        /// <summary>
        /// Auto reduce description
        /// </summary>
        public static string Bu_tru0
        {
            // Caption for the no choice, Vietnamese when M_LAN is "V" and English otherwise.
            get
            {
                //Multi language caption
                if (M_LAN == "V")
                    return "Không";
                else
                    return "No";
            }
        }

        /// <summary>
        /// Auto reduce description
        /// </summary>
        public static string Bu_tru1
        {
            // Caption for the yes choice, chosen by M_LAN in the same way.
            get
            {
                //Multi language caption
                if (M_LAN == "V")
                    return "Có";
                else
                    return "Yes";
            }
        }
        #endregion

        #region  static void Verify

        /// <summary>
        /// Kiểm tra tồn tại tên trường (column) trong dữ liệu nguồn.
        /// </summary>
        /// <param name="data">Dữ liệu nguồn</param>
        /// <param name="fieldList">Danh sách tên trường cần kiểm tra</param>
        public static void Verify(DataTable data, string fieldList)
        {
            // Returns early when the table is null or has no columns, or when the list is null or
            // empty.
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;
            var columns = data.Columns;
            // Entries are separated by ';' and only the part before ':' is looked up; "ma_so:Code"
            // checks column ma_so.
            string[] fields = fieldList.Split(";".ToCharArray());
            foreach (var field in fields)
            {
                string[] names = field.Split(":".ToCharArray());
                columns.Contains(names[0]);
            }
        }

        #endregion
    }
}
