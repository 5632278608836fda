/*
 * Runs one tax-report screen from start to finish. `Run` calls `Show`, which reads command
 * settings and company options and builds a one-row period filter table. It then opens the
 * `Glthuetk1nALoc` filter dialog and runs the stored procedure built by `GenSql`, showing the
 * result in a modal `FormBrowse` grid. The grid's hot keys and toolbar buttons re-query the data,
 * edit one row, preview a report, or export. They share static state: the filter dialog `loc`,
 * `cmdQuery`, and the current result table. `GenSql` must run before any handler that reuses
 * `cmdQuery`. When the dialog is cancelled, the query returns nothing, or the grid closes, the
 * process exits.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

using JalroTra;
using static JalroTra.Sys;

using System.Data;
using System.Data.SqlClient;
using SmReport;
using System.ComponentModel;

using SmErrorLib;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using TorriLix;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using System.Threading;

namespace GLTHUETK1TT80
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the latest query result; `oBrowse_CTRL_R` and `oBrowse_F5` replace it when they
        /// re-query.
        /// </summary>
        static DataSet dsGLTHUETK1TT80;
        /// <summary>
        /// Command settings row for the menu id; its columns supply titles, the stored procedure
        /// name, browse field lists and the report file.
        /// </summary>
        static DataRow drCommandInfo;
        FormBrowse oBrowse;
        /// <summary>
        /// Single-row table bound to the filter dialog, with columns ky1, nam1, ky2, nam2 and
        /// mau_bc; `Show` recreates it.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// Single-row header table for the report, refilled by every `GenSql` call and copied into
        /// the report data by `oBrowse_F7`.
        /// </summary>
        static DataTable dtInfo;

        /// <summary>
        /// First table of the current result; the grid view and all row edits work against it.
        /// </summary>
        public static DataTable dtGLTHUETK1TT80;

        static SqlCommand cmdQuery;

        /// <summary>
        /// Last field-list array split by `GetStringBrowse`; the local variables in `Show` and
        /// `oBrowse_CTRL_R` hide this name.
        /// </summary>
        static String[] sFieldArrays;

        /// <summary>
        /// One filter dialog instance kept for the whole run; `GenSql` and `UpdateTax` read its
        /// text boxes, so it is hidden rather than closed.
        /// </summary>
        static public Glthuetk1nALoc loc;

        /// <summary>
        /// Set from the filter row by `GenSql` and used to compute the period dates written to
        /// `dtInfo`.
        /// </summary>
        public static int Nam1, Ky1, Nam2, Ky2;
        public static DateTime M_ngay_ct0;

        static public String _ten_gd;
        static public String _ten_ktt;

        /// <summary>
        /// Written into the bosunglan column of `dtInfo`; nothing in this class changes it from
        /// zero.
        /// </summary>
        public static int nLanbosung = 0;

        public static string ma_nganh;
        public static string ten_nganh;
        public static string ten_nganh2;
        /// <summary>
        /// Default address texts, kept when the registration table lookup in `Show` throws.
        /// </summary>
        static String M_DIA_CHI = "Liên hệ với Vendora để biết thêm chi tiết";
        static String M_DIA_CHI2 = "Liên hệ với Vendora để biết thêm chi tiết";
        static String M_TINH_THANH = "";
        static String M_QUAN_HUYEN = "";
        public static String M_VERSION_HTKK = "";
        public static String M_VER_HTKK_NEW = "";
        static String M_PHONE = "";
        static String M_FAX = "";
        static String M_EMAIL = "";
        public static String K_XML = "";
        public static int M_SETUP_VER55 = 0;

        public override void Run()
        {
            // Namespace must be set before `Show` builds any forms.
            Namespace = "GLTHUETK1TT80";
            Show(Menu_Id);
        }


        public static string TemplateFields { get; set; }

        void Show(String id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            // The browse setting holds segments separated by '|'. Segment 1 becomes the template,
            // and `GetStringBrowse` takes segment 0 as the field list. For example, "a,b,c|tmpl"
            // gives the field list "a,b,c" and the template "tmpl". A value with no '|' throws
            // here.
            TemplateFields = M_LAN == "V"
              ? drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray())[1]
              : drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray())[1];

            _ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            _ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            // When the value does not parse, TryParse leaves `M_SETUP_VER55` at 0.
            int.TryParse(SysObj.GetSysVar("M_SETUP_VER55").ToString(), out M_SETUP_VER55);

            try
            {
                // The address is read from rows 5 and 6 of the registration table. A shorter table
                // throws, and the catch below keeps the current address values.
                DataTable dt = SysObj.GetRegInfo();
                if (dt != null)
                {
                    M_DIA_CHI = dt.Rows[5]["content"].ToString();
                    M_DIA_CHI2 = dt.Rows[6]["content"].ToString();
                }
                else
                {
                    M_DIA_CHI = SysObj.GetSysVar("M_DIA_CHI").ToString();
                    M_DIA_CHI2 = SysObj.GetSysVar("M_DIA_CHI").ToString();
                }
            }
            catch (Exception ex)
            { Debug.WriteLine(ex.Message); }

            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = SysObj.GetOption("M_PHONE").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();
            // These two values are cast straight to string instead of calling ToString, so a null
            // option stays null rather than throwing.
            M_VERSION_HTKK = (string)(object)SysObj.GetOption("M_VERSION_HTKK");
            M_VER_HTKK_NEW = (string)(object)SysObj.GetOption("M_VER_HTKK_NEW");

            // With no command settings, the method returns before any dialog is shown and `Run`
            // ends.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            dtInfo = new DataTable("tblInfo");

            
            // Column order must match the object array that `GenSql` adds as the single row.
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
            dtInfo.Columns.Add("ten_nganh");
            dtInfo.Columns.Add("ten_nganh2");



            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(Int32));
            dtFilter.Columns.Add("nam1", typeof(Int32));
            dtFilter.Columns.Add("ky2", typeof(Int32));
            dtFilter.Columns.Add("nam2", typeof(Int32));
            dtFilter.Columns.Add("mau_bc", typeof(Int32));

            int thang1 = 1, thang2 = 1;
            DateTime dt0 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime dt1 = dt0;

            try
            {
                var oj1 = SysObj.GetSysVar("M_THANG1");
                var oj2 = SysObj.GetSysVar("M_THANG2");

                // An empty setting falls back to the current month. A value that will not convert
                // to Int16 throws, and the catch keeps whatever month was already assigned
                // (initially 1).
                thang1 = oj1.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(oj1);
                thang2 = oj2.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(oj2);

                dt0 = new DateTime(DateTime.Now.Year, thang1, 1);
                dt1 = new DateTime(DateTime.Now.Year, thang2, 1);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }

            // Both years default to the current year, and mau_bc starts at 1.
            dtFilter.Rows.Add(new object[] { thang1, DateTime.Now.Year, thang2, DateTime.Now.Year, 1 });

            loc = new Glthuetk1nALoc();
            loc.DataContext = dtFilter;
            // The dialog gets a reference back to this instance through `XuLy`.
            loc.XuLy = this;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString());

            // A cancelled or closed filter dialog ends the process, because nothing else is open
            // at this point.
            if (!loc.ShowDialog()) // Dong form
            {
                Environment.Exit(0);
            }
            else  // Hien thi du lieu
            {
                // `GenSql` must run first because it builds `cmdQuery` and fills `dtInfo` from the
                // dialog's values.
                GenSql();
                // Read data from database
                dsGLTHUETK1TT80 = Sql.ExcuteReader(cmdQuery);
                if (dsGLTHUETK1TT80 == null || dsGLTHUETK1TT80.Tables.Count == 0)
                {
                    Environment.Exit(0);
                }
                else // Co du lieu
                {
                    dtGLTHUETK1TT80 = dsGLTHUETK1TT80.Tables[0];
                    // The filter table joins the result set. A DataTable can belong to only one
                    // DataSet, and `Show` creates a fresh `dtFilter`, so this works on the single
                    // pass made here.
                    dsGLTHUETK1TT80.Tables.Add(dtFilter);

                    // Khoi tao form browse
                    int mau = loc.cbmau_bc.SelectedIndex;
                    // Selected index 0 picks the short field list; any other index picks the
                    // second list.
                    String sFieldArrays = GetStringBrowse(mau);

                    oBrowse = new FormBrowse(SysObj, dtGLTHUETK1TT80.DefaultView, sFieldArrays);
                    oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
                    oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);

                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                    oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                    oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);

                    // Only rows whose in_ck value equals 1 are shown in the grid at first.
                    RecordFilter filter = (RecordFilter)oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
                    filter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

                    InitToolbar();

                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString().Trim());
                    oBrowse.frmBrw.LanguageID = "Glthuetk1TT156Browse";
                    // ShowDialog blocks until the browse window closes, and then the process
                    // exits.
                    oBrowse.ShowDialog();

                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Ctrl+L shows the same filter dialog again so its values can be changed before a later
        /// Ctrl+R. Setting isFirstLoad to false marks it as a reopen.
        /// </summary>
        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            // Focus is queued at Background priority so it runs after the window has become
            // visible and laid out.
            loc.Dispatcher.BeginInvoke(new Action(() => { loc.txtYear2.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
            // Cancelling Closing keeps the dialog alive and only hides it, because later calls
            // still read its text boxes. Each Ctrl+L adds another handler of the same kind.
            loc.Closing += delegate (object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
        }

        public void GenSql()
        {
            Ky1 = (Int32)dtFilter.Rows[0]["ky1"];
            Nam1 = (Int32)dtFilter.Rows[0]["nam2"];
            Ky2 = (Int32)dtFilter.Rows[0]["ky2"];
            Nam2 = (Int32)dtFilter.Rows[0]["nam2"];

            // `NgayTC` turns the period pairs into the first and last dates stored as ngay_ctbd
            // and ngay_ct in the header row.
            DateTime inF1 = NgayTC.StartOfPeriod(Nam1, Ky1);
            DateTime inT1 = NgayTC.EndOfPeriod(Nam2, Ky2);

            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(new object[] { inF1, inT1, _ten_gd, _ten_ktt, nLanbosung, Sys.Option.M_MA_THUE, M_DIA_CHI, M_DIA_CHI2, M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL, ten_nganh, ten_nganh2 });

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;

            cmdQuery.Parameters.Add("@ReCall", SqlDbType.VarChar).Value = "*";

            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Convert.ToInt32(loc.txtPeriod1.Text.Trim());
            cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Convert.ToInt32(loc.txtYear2.Text.Trim());
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Convert.ToInt32(loc.txtPeriod2.Text.Trim());
            cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Convert.ToInt32(loc.txtYear2.Text.Trim());
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();

            // @Advance is added only when there is an advanced filter text that does not contain
            // "1=1".
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
        }

        /// <summary>
        /// Adds an XML export button at position 2 and then relabels items 3 and 4. Those indexes
        /// count after the insert, so the items at 2 and 3 before it become 3 and 4. The check
        /// button is inserted at position 5 last. If there is no tbReport toolbar, nothing changes.
        /// </summary>
        void InitToolbar()
        {

            var obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");

            if (obj == null) return;

            ToolBar tbReport = obj as ToolBar;

            ToolBarButton abtnF4 = new ToolBarButton();
            abtnF4.BorderBrush = Brushes.Transparent;
            abtnF4.Name = "btnF4";
            abtnF4.Text = "Xuất XML";
            abtnF4.ToolTip = "F4";
            abtnF4.ImagePath = "Images\\AddNew.png";
            abtnF4.Click += new RoutedEventHandler(exportXml_Click);
            tbReport.Items.Insert(2, abtnF4);

            ToolBarButton abtnADD = new ToolBarButton();
            abtnADD.BorderBrush = Brushes.Transparent;
            abtnADD.Name = "btnKK";
            abtnADD.Text = "Kiểm tra loại kê khai cho hóa đơn";
            abtnADD.Text2 = "Check the declaration type for the invoice";
            abtnADD.ImagePath = "Images\\Preview.png";
            abtnADD.Click += new RoutedEventHandler(btnKK_Click);

            (tbReport.Items[3] as ToolBarButton).Text = "Sửa";
            (tbReport.Items[4] as ToolBarButton).Text = "Tính";

            tbReport.Items.Insert(5, abtnADD);
            

        }
        /// <summary>
        /// Starts the separate GLThueLoaiKK.exe module, passing a fixed code followed by the two
        /// period texts from the filter dialog.
        /// </summary>
        void btnKK_Click(object sender, RoutedEventArgs e)
        {
            string[] arr = new string[3];
            arr[0] = "35.05.05";
            arr[1] = loc.txtPeriod1.Text;
            arr[2] = loc.txtPeriod2.Text;
            SysFunc.CallModule("GLThueLoaiKK.exe", arr, Env.AppPath, "ZalnoVel", SysObj);
        }
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.Records.Count > 0)
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                oBrowse.DataGrid.Focus();
            }
            int index = 0;
            if (oBrowse.DataGrid.ActiveRecord != null) index = oBrowse.DataGrid.ActiveRecord.Index;

            cmdQuery.Parameters["@ReCall"].Value = "*";
            DataSet ds = Sql.ExcuteReader(cmdQuery);

            if (dsGLTHUETK1TT80 == null || ds == null) return;
            dsGLTHUETK1TT80 = ds;
            dtGLTHUETK1TT80 = dsGLTHUETK1TT80.Tables[0];

            String sFieldArrays = GetStringBrowse(loc.cbmau_bc.SelectedIndex);
            // Summary definitions are cleared from the old layout before the layouts are removed,
            // and `CreateSumFieldList` then adds them back for the new layout.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, sFieldArrays, dtGLTHUETK1TT80);
            oBrowse.DataGrid.FieldLayouts.Add(fl);
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, sFieldArrays);
            oBrowse.frmBrw.oBrowse.DataSource = dtGLTHUETK1TT80.DefaultView;

            //focus record duoc chon truoc do
            oBrowse.SetActiveRecord();
        }

        /// <summary>
        /// The toolbar export button runs the same code as the F4 key.
        /// </summary>
        void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }
        /// <summary>
        /// The local `loc` here is an export dialog and hides the static filter dialog field inside
        /// this method.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk1nAF4 loc = new Glthuetk1nAF4();

            if (M_LAN == "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
                
            else
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());

            loc.ShowDialog();
        }

        /// <summary>
        /// Adds a handler that, whenever the records in view change, walks the top-level records
        /// and sets bold type on rows whose bold column is "1" and normal type on the rest. Records
        /// with no presenter yet are skipped until they scroll into view. The method then removes
        /// itself from Loaded, so a later Loaded event does not add the handler again.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += delegate (object s, RecordsInViewChangedEventArgs args)
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);
                        if (recordPresenter != null)
                        {
                            if (record.RecordType == RecordType.DataRecord)
                            {
                                if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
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
                }
            };
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        /// <summary>
        /// F3 edits the active row through a one-row copy. The copy has the result table's schema,
        /// so the dialog changes nothing in the grid until it is confirmed.
        /// </summary>
        void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;

            DataRecord dataRecord = (DataRecord)oBrowse.ActiveRecord;
            DataTable table = dtGLTHUETK1TT80.Clone();
            table.Rows.Add(((DataRowView)dataRecord.DataItem).Row.ItemArray);

            Glthuetk1nAF3 loc = new Glthuetk1nAF3();

            if (M_LAN != "V")
            {
                loc.Title = "Edit";
                // In English mode the dialog shows chi_tieu2 in chi_tieu. Because the whole row is
                // copied back on confirmation, that text then stays in the grid row's chi_tieu.
                table.Rows[0]["chi_tieu"] = table.Rows[0]["chi_tieu2"];
            }

            loc.DataContext = table;

            // On confirmation the table row is saved first, and then the edited values replace the
            // grid row.
            if (!loc.ShowDialog()) return;
            UpdateTax(table.Rows[0]);
            ((DataRowView)dataRecord.DataItem).Row.ItemArray = table.Rows[0].ItemArray;
        }
        /// <summary>
        /// Writes ds, ds_nt, thue and thue_nt for one row of Ctthuetk1tt80. The row is found by
        /// year and period taken from the filter dialog's second year and period boxes, plus the
        /// row's stt and ma_so. Null or DBNull amounts are sent as 0.
        /// </summary>
        void UpdateTax(DataRow dataRow)
        {
            System.Globalization.CultureInfo sys_cur = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The thread culture is en-US while the update is built and run, and it is set back to
            // the saved culture only after the command returns.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            Object chi_tieu = dataRow["chi_tieu"];
            Object ds = dataRow["ds"];
            Object ds_nt = dataRow["ds_nt"];
            Object thue = dataRow["thue"];
            Object thue_nt = dataRow["thue_nt"];
            Object fstt = dataRow["stt"];
            Object ma_so = dataRow["ma_so"];

            if (ds is DBNull || ds == null) ds = 0;
            if (ds_nt is DBNull || ds_nt == null) ds_nt = 0;
            if (thue is DBNull || thue == null) thue = 0;
            if (thue_nt is DBNull || thue_nt == null) thue_nt = 0;

            String sSql = @"UPDATE Ctthuetk1tt80 SET ds = @ds, ds_nt = @ds_nt, thue = @thue, thue_nt = @thue_nt WHERE nam = @nam AND ky = @ky AND stt = @stt AND ma_so = @ma_so";

            SqlCommand cmdUpdate = new SqlCommand(sSql);
            cmdUpdate.Parameters.AddWithValue("@ds", ds);
            cmdUpdate.Parameters.AddWithValue("@ds_nt", ds_nt);
            cmdUpdate.Parameters.AddWithValue("@thue", thue);
            cmdUpdate.Parameters.AddWithValue("@thue_nt", thue_nt);
            cmdUpdate.Parameters.AddWithValue("@nam", loc.txtYear2.Text.Trim());
            cmdUpdate.Parameters.AddWithValue("@ky", loc.txtPeriod2.Text.Trim());
            cmdUpdate.Parameters.AddWithValue("@stt", fstt ?? DBNull.Value);
            cmdUpdate.Parameters.AddWithValue("@ma_so", ma_so ?? DBNull.Value);

            Sql.ExcuteNonQuery(cmdUpdate);

            System.Threading.Thread.CurrentThread.CurrentCulture = sys_cur;
        }

        /// <summary>
        /// Ctrl+A ticks the tag on every row and Ctrl+U clears it. Space with no modifier toggles
        /// the tag on the active row.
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

            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
                SelectEntry();
        }

        /// <summary>
        /// F7 previews the report. Its data set holds a copy of `dtInfo` as table 0 and the rows
        /// currently in the grid's view as table 1. Changes are accepted first, so the copied rows
        /// carry no pending edits.
        /// </summary>
        void oBrowse_F7(object sender, EventArgs e)
        {
            #region Tao record set cho report
            ReportManager report = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());

            DataSet rsData = new DataSet();
            dtGLTHUETK1TT80.AcceptChanges();            
            rsData.Tables.Add(dtInfo.Copy());
            rsData.Tables.Add(dtGLTHUETK1TT80.DefaultView.ToTable());

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref rsData, 1);
                     
            report.Preview(rsData);
            #endregion
        }

        void oBrowse_F5(object sender, EventArgs e)
        {
            // Ending edit mode and updating the active record pushes a just-clicked tag checkbox
            // into the DataTable before the Select below reads it.
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null)
                ((DataRecord)oBrowse.DataGrid.ActiveRecord).Update();

            // When no row is tagged, F5 only moves focus to the last record. When rows are tagged,
            // it re-runs the query for just those rows.
            DataRow[] ndr = dtGLTHUETK1TT80.Select("tag = true");

            // Khong chon dong nao thi reload
            // Hoac chon dut may dong
            if (!ndr.Any())
            {
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
            }
            else
            {
                String strRecalls = "";
                foreach (DataRow dr in ndr)
                    strRecalls += "," + ((Int64)dr["recno"]).ToString("000");
                strRecalls = strRecalls.Substring(1);

                Debug.WriteLine(strRecalls);

                cmdQuery.Parameters["@ReCall"].Value = strRecalls;
                DataSet _ds = Sql.ExcuteReader(cmdQuery);

                if (dsGLTHUETK1TT80 == null || _ds == null)
                {
                    // Focus den record cuoi cung
                    if (oBrowse.DataGrid.Records.Count > 0)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                    return;
                }

                // Gan tap du lieu moi
                dsGLTHUETK1TT80 = _ds;
                dtGLTHUETK1TT80 = dsGLTHUETK1TT80.Tables[0];

                // Load lan luoi
                oBrowse.DataGrid.DataSource = dtGLTHUETK1TT80.DefaultView;

                // Focus den record cuoi cung
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];

                // Old summary definitions are cleared before `UpdateSumaryFields` so the totals
                // are not defined twice.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }
        }



        /// <summary>
        /// Makes the tag column an editable checkbox. The tk_no and tk_co columns get link styling
        /// and cannot be edited.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field selected = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            selected.Settings.EditAsType = typeof(bool);
            selected.Settings.EditorType = typeof(XamCheckEditor);
            selected.Settings.AllowEdit = true;

            var _grid = sender as XamDataGrid;
            _grid.FieldLayouts[0].Fields["tk_no"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
            _grid.FieldLayouts[0].Fields["tk_no"].Settings.AllowEdit = false;

            _grid.FieldLayouts[0].Fields["tk_co"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
            _grid.FieldLayouts[0].Fields["tk_co"].Settings.AllowEdit = false;
        }

        void SelectEntry()
        {
            DataRecord dataRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dataRecord == null || dataRecord.RecordType != RecordType.DataRecord) return;
            Cell cell = dataRecord.Cells["tag"];
            // An empty tag becomes false on the first toggle rather than true.
            if (cell.Value == null || cell.Value is DBNull) cell.Value = false;
            else cell.Value = !(bool)cell.Value;
        }

        /// <summary>
        /// Sets the tag on every top-level data record, ending edit mode and updating each one so
        /// the value reaches the DataTable.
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

        /// <summary>
        /// Form 0 uses the first browse setting for the current language (V or not); any other
        /// value uses the second. The method stores the split segments in `sFieldArrays` and
        /// returns segment 0, the field list.
        /// </summary>
        String GetStringBrowse(int mau)
        {           
            if (M_LAN == "V")
            {
                if (mau == 0)
                    // mau rut gon
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    // mau le
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            }
            else
            {
                if (mau == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            }

            String sBrowse = sFieldArrays[0];
            return sBrowse;
        }
    }
}
