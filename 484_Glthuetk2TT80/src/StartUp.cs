/*
 * Runs a browse-and-edit screen over the result of a stored procedure. Run calls Show, which reads
 * command metadata and company options, builds an info table and a one-row filter table, and shows
 * the filter dialog. GenSql then turns the dialog's values into the shared cmdQuery. The result is
 * shown in a FormBrowse grid whose hotkeys edit one row (F3), re-run the query for tagged rows
 * (F5), reload everything (CTRL_R), reopen the filter (CTRL_L) and preview a report (F7). All of
 * these share the static fields, so GenSql must have run before any handler reuses cmdQuery,
 * dtInfo or dtGlthuetk2tt156.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using System.Diagnostics;
using System.Threading;

using System.Data;
using System.Data.SqlClient;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;

using JalroTra;

using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

namespace Glthuetk2TT80
{
    /// <summary>
    /// Almost all state is static, so every instance and the dialogs that receive this object
    /// through loc.XuLy see the same command, tables and filter.
    /// </summary>
    public class StartUp: StartupBase
    {
        // Get from DB
        static DataSet dsGlthuetk2tt156;
       
        /// <summary>
        /// Metadata row for the menu id. Show and the handlers read its Vbrowse1/2, Ebrowse1/2,
        /// Title, Title2, store_proc, Bar, Bar2 and rep_file columns.
        /// </summary>
        static DataRow drCommandInfo;
        private FormBrowse oBrowse;
        //--------------------------------------
        static DataTable dtInfo;
        /// <summary>
        /// Show replaces this with a fresh table, binds it to the filter dialog, and then appends
        /// it to the first result DataSet.
        /// </summary>
        static System.Data.DataTable dtFilter = new System.Data.DataTable("Filter");
        /// <summary>
        /// GenSql copies this value into the "bosunglan" column of the info row each time it runs.
        /// </summary>
        public static int nLanbosung = 0;
        /// <summary>
        /// GenSql copies this value into the "Ma_hs_da" column of the info row.
        /// </summary>
        public static string nMaHS = "";
        
        // get from sql
        public static DataTable dtGlthuetk2tt156;
        static SqlCommand cmdQuery;
        /// <summary>
        /// Holds the pipe-split browse definition from the last GetStringBrowse call. Element 0 is
        /// the layout name that call returns.
        /// </summary>
        static string[] sFieldArrays;

        /// <summary>
        /// The company fields start with defaults and are overwritten in Show. The two address
        /// defaults survive only when reading the registration info fails.
        /// </summary>
        static string M_MST = "";
        static string M_DIA_CHI = "Liên hệ với Contoso để biết thêm chi tiết";
        static string M_DIA_CHI2 = "Liên hệ với Contoso để biết thêm chi tiết";
        static string M_TINH_THANH = "";
        static string M_QUAN_HUYEN = "";
        static string M_PHONE = "";
        static string M_FAX = "";
        static string M_EMAIL = "";
        public static string K_XML = "";
        public static string M_VERSION_HTKK = "";
        public static string M_VER_HTKK_NEW = "";
        public static int M_SETUP_VER55 = 0;
        public static string[] listVersion = new string[] { "3", "4", "5", "6" };

        /// <summary>
        /// Show sets these through GenSql from the filter dialog. UpdateTax uses Nam2 and Ky2 as
        /// the year and period of the row it updates.
        /// </summary>
        public static int Nam1;
        public static int Ky1;
        public static int Nam2;
        public static int Ky2;
        
        /// <summary>
        /// Filled in Show from the system variable M_NGAY_KY1 through Convert.ToDateTime.
        /// </summary>
        public static DateTime M_ngay_ct0; //ngày ký
        private string _ten_gd;
        private string _ten_ktt;
        /// <summary>
        /// Kept static because GenSql, CTRL_L, btnKK_Click and CTRL_R read its controls after its
        /// first ShowDialog returns.
        /// </summary>
        public static Glthuetk2nALoc loc;

        static string p;

        /// <summary>
        /// Sets the namespace before Show runs, so code that reads StartupBase.Namespace during
        /// Show sees this module's value.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Glthuetk2TT80";
            Show(StartupBase.Menu_Id);
        }
        #region Properties

        /// <summary>
        /// Holds segment 1 of the language's first browse definition. For example, "X|Y" gives "Y".
        /// </summary>
        public static string TemplateFields
        {
            get { return p; }
            set { p = value; }
        }
        #endregion
        /// <summary>
        /// The converter maps a code string to a bool for binding. For example, "1" gives true, " 2
        /// " gives false after trimming, and null or DBNull give false.
        /// </summary>
        [ValueConversion(typeof(string),typeof(bool))]
        class KindConvrter: IValueConverter
        {
          
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null || value is DBNull)
                    return false;
                return value.ToString().Trim()!="2" ;
            }
          
            /// <summary>
            /// The reverse direction returns the value's ToString, so true becomes "True" rather
            /// than a code. Null or DBNull become "0".
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null || value is DBNull)
                    return "0";
                else 
                return value.ToString();
            }
        }
        /// <summary>
        /// Every exit path ends the method: a cancelled filter or empty result returns after the
        /// shutdown check, and a closed browse ends the process with Environment.Exit.
        /// </summary>
        void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            // The browse definition must contain at least one '|'. Otherwise index 1 is out of
            // range and Show throws before any dialog opens.
            if (StartupBase.M_LAN=="V")
                TemplateFields = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray())[1];
            else
                TemplateFields = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray())[1];

            // ngày ký
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            _ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            _ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            // If the variable does not parse, TryParse leaves M_SETUP_VER55 at 0.
            int.TryParse(SysObj.GetSysVar("M_SETUP_VER55").ToString(), out M_SETUP_VER55);
            M_MST = SysObj.GetOption("M_MA_THUE").ToString();
            // If the registration table has fewer than seven rows, indexing throws. The exception
            // is only written to debug output, and the default addresses stay.
            try
            {
                DataTable dt = SysObj.GetRegInfo();
                if (dt!=null)
                {
                    M_DIA_CHI = dt.Rows[5]["content"].ToString();
                    M_DIA_CHI2 = dt.Rows[6]["content"].ToString();
                }
            }
            catch (Exception xcp)
            {
                Debug.WriteLine(xcp.Message);
            }
            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = SysObj.GetOption("M_PHONE").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();
            // These casts throw if the option holds a non-string value. A null option stays null.
            M_VERSION_HTKK = (string)SysObj.GetOption("M_VERSION_HTKK");
            M_VER_HTKK_NEW = (string)SysObj.GetOption("M_VER_HTKK_NEW");
            //----------
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                return;

            //---- Default value of Filter
            dtInfo = new DataTable("tblInfo");
            // The column order must match the positional object array that GenSql adds. Reordering
            // either side puts values in the wrong columns.
            dtInfo.Columns.Add(new DataColumn("ngay_ctbd", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("bosunglan");
            dtInfo.Columns.Add("M_MST");         //Ma so thue
            dtInfo.Columns.Add("M_DIA_CHI");     //Dia chi 1
            dtInfo.Columns.Add("M_DIA_CHI2");     //Dia chi 2 
            dtInfo.Columns.Add("M_TINH_THANH");  //Tinh Thanh
            dtInfo.Columns.Add("M_QUAN_HUYEN");  //Quan huyen
            dtInfo.Columns.Add("M_PHONE");       //Phone
            dtInfo.Columns.Add("M_FAX");         //Fax
            dtInfo.Columns.Add("M_EMAIL");        //Email

            dtInfo.Columns.Add("Ma_hs_da");       //Ma so ho so dai ly thue   
            

            // The columns are filled positionally by the Rows.Add call below in the order ky1,
            // nam1, ky2, nam2, mau_bc.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("nam2", typeof(int));
            dtFilter.Columns.Add("mau_bc", typeof(int));
            
            int iPeriod1 = 1, iPeriod2 = 1;
            DateTime fromDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime toDate = fromDate;
            try
            {
                object oPeriod1 = SysObj.GetSysVar("M_THANG1");
                object oPeriod2 = SysObj.GetSysVar("M_THANG2");
                // An empty system variable falls back to the current month. For example, "" in
                // March gives 3, and "7" gives 7. If conversion throws, the catch keeps the
                // default of 1.
                iPeriod1 = oPeriod1.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(oPeriod1);
                iPeriod2 = oPeriod2.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(oPeriod2);
                fromDate = new DateTime(DateTime.Now.Year, iPeriod1, 1);
                toDate = new DateTime(DateTime.Now.Year, iPeriod2, 1);
            }
            catch (Exception xcp)
            {
                ErrorLog.CatchMessage(xcp);
            }

            // Both years are set to the current year, and the report-form column starts at 1.
            dtFilter.Rows.Add(new object[] { iPeriod1, DateTime.Now.Year, iPeriod2, DateTime.Now.Year, 1 });

            // The dialog edits dtFilter through binding. It also gets this object through XuLy so
            // it can call back into the module.
            loc = new Glthuetk2nALoc();
            loc.DataContext = dtFilter;
            loc.XuLy = this;

            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (StartupBase.M_LAN != "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            
            // Hiển thị form đầu vào. true thì thể hiện  các thành phần khác
            if (!loc.ShowDialog())
            {
                // Cancelling the filter shuts the application down unless it runs inside
                // ZalnoVel, where only this module returns.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                // Inside the host process named in the check, the shutdown is skipped and only
                // this module returns.
                return;
            }

            // GenSql must run before the query, because it creates cmdQuery and fills the info row
            // from the dialog's current values.
            GenSql();
            // Dùng cho Debug
            string sql = SysObj.SqlString(cmdQuery);
            //read
            
            dsGlthuetk2tt156 = Sql.ExcuteReader(cmdQuery);
            // A null result or one with no tables follows the same exit rule as a cancelled
            // filter.
            if (dsGlthuetk2tt156 == null || dsGlthuetk2tt156.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }

            dtGlthuetk2tt156 = dsGlthuetk2tt156.Tables[0];
            
            // A DataTable can belong to only one DataSet, and Add throws otherwise. It works here
            // because Show creates dtFilter anew just above.
            dsGlthuetk2tt156.Tables.Add(dtFilter);

            // Combo index 0 selects browse definition 1, and any other index selects definition 2
            // (see GetStringBrowse).
            int iMauBC = loc.cbmau_bc.SelectedIndex;
            string sFields = GetStringBrowse(iMauBC);

            // The grid is bound to the table's DefaultView, and F7 exports that same view.
            oBrowse = new FormBrowse(SysObj, dtGlthuetk2tt156.DefaultView, sFields);
            oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            // CTRL_L is wired with the CTRL_R delegate type, and its handler has the same
            // signature.
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            // DataGrid_Loaded unsubscribes itself, so the bold-row logic is attached only once per
            // grid.
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            //--------------------------------------
            InitToolbar();

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            oBrowse.frmBrw.LanguageID = "Glthuetk2TT156Browse";
            // ShowDialog blocks until the browse closes. Only then does the following
            // Environment.Exit run.
            oBrowse.ShowDialog();

            // Ends the whole process when the browse closes, even under ZalnoVel.
            Environment.Exit(0);
        }

        /// <summary>
        /// Adds the XML export and check buttons to the report toolbar and relabels two of its
        /// items. If the toolbar is not found, nothing changes.
        /// </summary>
        private void InitToolbar()
        {
            object tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tb == null)
                return;

            System.Windows.Controls.ToolBar tbReport = tb as System.Windows.Controls.ToolBar;
            
            ToolBarButton btnExportXml = new ToolBarButton();
            btnExportXml.BorderBrush = Brushes.Transparent;
            btnExportXml.Name = "btnF4";
            btnExportXml.Text = "Xuất XML";
            btnExportXml.ToolTip = "F4";
            btnExportXml.ImagePath = @"Images\AddNew.png";

            btnExportXml.Click+=new RoutedEventHandler(exportXml_Click);
            // After this insert, every later item moves up by one. The indexes 3 and 4 below
            // therefore refer to the list after this insert.
            tbReport.Items.Insert(2, btnExportXml);
            //---------------

            ToolBarButton btnKK = new ToolBarButton();
            btnKK.BorderBrush = Brushes.Transparent;
            btnKK.Name = "btnKK";
            btnKK.Text = "Kiểm tra loại kê khai cho hóa đơn";
            btnKK.Text2 = "Check the declaration type for the invoice";
            btnKK.ImagePath = @"Images\Preview.png";

            btnKK.Click += new RoutedEventHandler(btnKK_Click);

            //Doi ten Sua
            (tbReport.Items[3] as ToolBarButton).Text="Sửa";
            (tbReport.Items[4] as ToolBarButton).Text="Tính";

            // This is inserted last, at position 5 of the already-shifted list, so it lands just
            // after the two relabelled buttons.
            tbReport.Items.Insert(5, btnKK);
        }
        private void btnKK_Click(object sender, RoutedEventArgs e)
        {
            // Starts the external module with a fixed code and the period texts currently shown in
            // the filter dialog.
            LorlaNor.SysFunc.CallModule("GLThueLoaiKK.exe", new string[] { "35.05.05", ((ValueEditor)loc.txtPeriod1).Text, ((ValueEditor)loc.txtPeriod2).Text }, JalroTra.Sys.Env.AppPath, "ZalnoVel", StartupBase.SysObj);

        }

        /// <summary>
        /// Shows the filter dialog again without a modal loop.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {

            loc.isFirstLoad = false;
            loc.Visibility = System.Windows.Visibility.Visible;

            // Focus is queued at Background priority so it runs after the dialog has become
            // visible and finished layout.
            loc.Dispatcher.BeginInvoke((Action)delegate()
            {
                loc.txtYear2.Focus();

            }, System.Windows.Threading.DispatcherPriority.Background, null);

            // Closing is cancelled and the dialog is hidden, so the same loc instance and its
            // values stay usable. Each CTRL_L adds one more identical handler.
            loc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                loc.Visibility = System.Windows.Visibility.Hidden;
            };
        }
        /// <summary>
        /// Rebuilds both the info row and the command from the filter dialog. dtInfo and
        /// drCommandInfo must already be set by Show.
        /// </summary>
        public void GenSql()
        {
            Ky1 = Convert.ToInt32(loc.txtPeriod1.Value);
            Nam1 = Convert.ToInt32(loc.txtYear2.Value);
            Ky2 = Convert.ToInt32(loc.txtPeriod2.Value);
            Nam2 = Convert.ToInt32(loc.txtYear2.Value);

            DateTime fromDate = NgayTC.StartOfPeriod(Nam1, Ky1);
            DateTime toDate = NgayTC.EndOfPeriod(Nam2, Ky2);


            // Clearing first keeps dtInfo at exactly one row, which F7 hands to the report.
            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(new object[] {fromDate,toDate , _ten_gd, _ten_ktt, nLanbosung, M_MST, M_DIA_CHI, M_DIA_CHI2, M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL, nMaHS});

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;

            // "*" is what the first load and CTRL_R send. F5 replaces it with a list of tagged
            // record numbers.
            cmdQuery.Parameters.Add("@ReCall", SqlDbType.VarChar).Value = "*";
            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
            // @Advance is added only for a non-empty filter that does not contain "1=1". For
            // example, "ma_kh='A'" is sent, but "1=1 AND ma_kh='A'" is not.
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
        }

        /// <summary>
        /// Re-runs the query with "*" and rebuilds the grid's field layout and summaries from the
        /// current report-form choice. If the query returns null, the grid is left unchanged.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int index = 0;
            if (oBrowse.DataGrid.ActiveRecord != null)
                index = oBrowse.DataGrid.ActiveRecord.Index;

            cmdQuery.Parameters["@ReCall"].Value = "*";
            DataSet tempDataset = Sql.ExcuteReader(cmdQuery);
            if (dsGlthuetk2tt156 == null || tempDataset == null)
                return;

            dsGlthuetk2tt156 = tempDataset;
            dtGlthuetk2tt156 = dsGlthuetk2tt156.Tables[0];

            string sFields = GetStringBrowse(loc.cbmau_bc.SelectedIndex);
            // Summaries are cleared through FieldLayouts[0] before the layouts are cleared, since
            // that index no longer exists afterwards.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.DataGrid.FieldLayouts.Clear();

            // The new layout is built from the fresh table, so columns added or removed by the
            // procedure are shown.
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, sFields, dtGlthuetk2tt156);
            oBrowse.DataGrid.FieldLayouts.Add(fl);
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, sFields); // Tinh toan cac dong tong

            oBrowse.DataGrid.DataSource = dtGlthuetk2tt156.DefaultView;
            oBrowse.SetActiveRecord();
        }

        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            // The toolbar button and the F4 key open the same dialog.
            oBrowse_F4(null,null);
        }
        void oBrowse_F4(object sender, EventArgs e)
        {
            // The dialog title comes from the Bar or Bar2 metadata column, depending on the
            // language.
            Glthuetk2nAF4 frmSua = new Glthuetk2nAF4();
            if (StartupBase.M_LAN == "V")
                frmSua.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                frmSua.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            
            frmSua.ShowDialog();
        }
        /// <summary>
        /// Hooks RecordsInViewChanged so that each visible data row is bold when its "bold" column
        /// reads "1", and normal otherwise.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record == null)
                        continue;

                    // Records with no presenter, such as those not currently on screen, are
                    // skipped. They are styled when a later view change brings them into view.
                    RecordPresenter rp = RecordPresenter.FromRecord(record);
                    if (rp != null && record.RecordType == RecordType.DataRecord)
                    {
                        if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                        {
                            rp.FontWeight = FontWeights.Bold;
                        }
                        else
                            rp.FontWeight = FontWeights.Normal;
                    }
                }
            };
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        /// <summary>
        /// Edits a copy of the active row and writes it back only after the dialog confirms.
        /// </summary>
        void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;

            DataRecord drPM = oBrowse.ActiveRecord;

            // Clone copies only the schema. The copy therefore gives the dialog one row to bind
            // to, without touching the grid's row until confirmation.
            DataTable dtTemp = dtGlthuetk2tt156.Clone();
            dtTemp.Rows.Add((drPM.DataItem as DataRowView).Row.ItemArray);

            Glthuetk2nAF3 frmSua = new Glthuetk2nAF3();
            if (StartupBase.M_LAN != "V")
            {
                frmSua.Title = "Edit";
                // In English mode the dialog shows the text from chi_tieu2, placed in the copy's
                // chi_tieu column.
                dtTemp.Rows[0]["chi_tieu"] = dtTemp.Rows[0]["chi_tieu2"];
            }
            
            frmSua.DataContext = dtTemp;

            if (!(bool)frmSua.ShowDialog())
                return;

            // Them phan cap nhap so lieu
            UpdateTax(dtTemp.Rows[0]);

            // Update gt vao khoi du lieu tong hop
            (drPM.DataItem as DataRowView).Row.ItemArray = dtTemp.Rows[0].ItemArray;
        }

        /// <summary>
        /// Writes the four amount columns of one row to Ctthuetk2tt80. The row is matched by year
        /// Nam2, period Ky2, stt and ma_so.
        /// </summary>
        void UpdateTax(DataRow dataRow)
        {
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The culture is switched to en-US during the update and restored at the end of the
            // method.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            object chi_tieu = dataRow["chi_tieu"];
            object ds = dataRow["ds"];
            object ds_nt = dataRow["ds_nt"];
            object thue = dataRow["thue"];
            object thue_nt = dataRow["thue_nt"];
            object stt = dataRow["stt"];
            object ma_so = dataRow["ma_so"];

            // A null or DBNull amount is written as 0, so a cleared cell in the dialog stores
            // zero.
            if (ds == null || ds is DBNull)
                ds = 0;
            if (ds_nt == null || ds_nt is DBNull)
                ds_nt = 0;

            if (thue == null || thue is DBNull)
                thue = 0;


            if (thue_nt == null || thue_nt is DBNull)
                thue_nt = 0;

            SqlCommand cmdUpdate = new SqlCommand("UPDATE Ctthuetk2tt80 SET ds = @ds, ds_nt = @ds_nt, thue = @thue, thue_nt = @thue_nt WHERE nam = @nam AND ky = @ky AND stt = @stt AND ma_so = @ma_so");
            cmdUpdate.Parameters.AddWithValue("@ds", ds);
            cmdUpdate.Parameters.AddWithValue("@ds_nt", ds_nt);
            cmdUpdate.Parameters.AddWithValue("@thue", thue);
            cmdUpdate.Parameters.AddWithValue("@thue_nt", thue_nt);
            cmdUpdate.Parameters.AddWithValue("@nam", Nam2);
            cmdUpdate.Parameters.AddWithValue("@ky", Ky2);
            // A parameter whose Value is a C# null is treated by SqlClient as not supplied, so
            // null is replaced with DBNull.Value.
            cmdUpdate.Parameters.AddWithValue("@stt", stt ?? DBNull.Value);
            cmdUpdate.Parameters.AddWithValue("@ma_so", Convert.ToString(ma_so));
            Sql.ExcuteNonQuery(cmdUpdate);
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>
        /// The modifiers must equal exactly Control, so Ctrl+Shift+A does nothing. Space toggles
        /// the active row's tag only when no modifier is held.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }

            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
                SelectEntry();
        }

        /// <summary>
        /// Previews the report named in rep_file. The DataSet it receives holds the info row as
        /// table 0 and the grid's current view as table 1.
        /// </summary>
        void oBrowse_F7(object sender, EventArgs e)
        {
            string mau_bc = drCommandInfo["rep_file"].ToString();
            ReportManager oMan = new ReportManager(SysObj, mau_bc);

            DataSet tempDataset = new DataSet();
            tempDataset.Tables.Add(dtInfo.Copy());
            // DefaultView.ToTable keeps only the rows and order that the view currently shows.
            tempDataset.Tables.Add(dtGlthuetk2tt156.DefaultView.ToTable());

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref tempDataset, "TableTT156");

            oMan.Preview(tempDataset);
        }

        /// <summary>
        /// Re-runs the query for tagged rows only and rebinds the grid. With nothing tagged, it
        /// only moves to the last record.
        /// </summary>
        void oBrowse_F5(object sender, EventArgs e)
        {
            // The pending cell edit and the record are committed first, so a just-ticked tag
            // checkbox reaches the DataRow before Select reads it.
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            int index = oBrowse.DataGrid.ActiveRecord != null ? oBrowse.DataGrid.ActiveRecord.Index : 0;

            DataRow[] drCTTK = dtGlthuetk2tt156.Select("tag = true");

            if (!drCTTK.Any())
            {
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                return;
            }
            string masterStr = "";
            foreach (DataRow row in drCTTK)
            {
                // recno must hold a long, or the cast throws. The values are padded to three
                // digits, so recno 7 and 12 give ",007,012". A value of 1234 keeps all four
                // digits.
                masterStr += "," + ((long)row["recno"]).ToString("000");
            }
            // Drops the leading comma, which leaves "007,012" in the example above.
            masterStr = masterStr.Substring(1);
            Debug.WriteLine(masterStr);

            cmdQuery.Parameters["@ReCall"].Value = masterStr;
            DataSet tempDataset = Sql.ExcuteReader(cmdQuery);
            if (dsGlthuetk2tt156 == null || tempDataset == null)
            {
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                return;
            }

            dsGlthuetk2tt156 = tempDataset;
            dtGlthuetk2tt156 = dsGlthuetk2tt156.Tables[0];

            // Only the data source changes here. Unlike CTRL_R, the existing field layout is kept.
            oBrowse.DataGrid.DataSource = dtGlthuetk2tt156.DefaultView;

            if (oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];

            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields(); // Tinh toan cac dong tong
        }

        #region Grid
        /// <summary>
        /// Makes "tag" an editable checkbox column, and shows tk_no and tk_co with the link cell
        /// style as read-only.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field fTag = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            fTag.Settings.EditAsType = typeof(bool);
            fTag.Settings.EditorType = typeof(XamCheckEditor);
            fTag.Settings.AllowEdit = true;

            XamDataGrid grid = sender as XamDataGrid;
            grid.FieldLayouts[0].Fields["tk_no"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
            grid.FieldLayouts[0].Fields["tk_no"].Settings.AllowEdit = false;

            grid.FieldLayouts[0].Fields["tk_co"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
            grid.FieldLayouts[0].Fields["tk_co"].Settings.AllowEdit = false;
        }
        #endregion
        /// <summary>
        /// Lay ten bo nhap lieu MBC
        /// </summary>
        /// /// <param name="mau">Bien lua chon mau BC</param>
        /// <returns></returns>
        string GetStringBrowse(int mau)
        {
            // For example, with M_LAN "V" and mau 0, a Vbrowse1 of "A|B" returns "A" and leaves
            // {"A","B"} in sFieldArrays.
            string frmName = "";
            if (StartupBase.M_LAN == "V")
                if (mau == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (mau == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray()); 
            frmName = sFieldArrays[0];

            return frmName;
        }

        /// <summary>
        /// Toggles the tag of the active data record. A null or DBNull tag becomes false, so on
        /// such a row a second Space is needed to tick it.
        /// </summary>
        void SelectEntry()
        {
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord)
                return;
            Cell cl = record.Cells["tag"];
            if (cl.Value == null || cl.Value is DBNull)
                cl.Value = false;
            else
                cl.Value = !(bool)cl.Value;
        }

        /// <summary>
        /// Sets every record's tag and commits each one. EndEditMode and Update push the value into
        /// the DataRow, where F5's Select can find it.
        /// </summary>
        void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord record = oBrowse.DataGrid.Records[i] as DataRecord;
                if (record != null)
                {
                    record.Cells["tag"].Value = tag;
                    record.Cells["tag"].EndEditMode();
                    record.Update();
                }
            }
        }
        //---------------------
        #region Static resource
        public static string FcCaption
        {
            get { return StartupBase.M_LAN == "V" ? "Ngoại tệ" : "Fc"; }
        }

        public static string ReportTypeCaption
        {
            // The StartupBase.M_MA_NT0 value is placed between the label and "/Ngoại tệ" or "/Fc".
            get { return StartupBase.M_LAN == "V" ? "Mẫu " + StartupBase.M_MA_NT0 + "/Ngoại tệ" : "Report form " + StartupBase.M_MA_NT0 + "/Fc"; }
        }


        public static string Bu_tru0
        {
            get { return StartupBase.M_LAN == "V" ? "Không" : "No"; }
        }
        /// <summary>
        /// Caption pair for yes and no. It follows the same language check as Bu_tru0.
        /// </summary>
        public static string Bu_tru1 { get { return StartupBase.M_LAN == "V" ? "Có" : "Yes"; } }
        #endregion
        //--------------- 
        public static void Verify(DataTable data, string fieldList)
        {
            // Null data, a table with no columns, or an empty list make Verify return without
            // output.
            if (data == null)
                return;
            if (data.Columns.Count == 0)
                return;
            if (fieldList == null || fieldList.Length == 0)
                return;

            DataColumnCollection dc = data.Columns;
            string[] fList = fieldList.Split(";".ToCharArray());

            string[] fedit;
            foreach (string f in fList)
            {
                // Only the text before the first ':' is checked. For example, "ma_so:100;ds"
                // checks "ma_so" and "ds". A missing column is only written to debug output.
                fedit = f.Split(":".ToCharArray());
                if (!dc.Contains(fedit[0]))
                    Debug.WriteLine(string.Format("Column {0} is invalid.", fedit[0]));
            }

        }
    }
}
