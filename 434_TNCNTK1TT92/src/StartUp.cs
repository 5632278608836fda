/*
 * Runs one report screen: it reads the command's configuration row and many system options, shows
 * a filter dialog bound to a one-row filter table, turns the chosen year and months into a
 * stored-procedure call, and shows the first result table in a browse grid. The procedure's result
 * must hold at least three tables. The second and third are kept as dtSub1 and dtSub2, and F7
 * sends them to the report preview together with a one-row header table. Editing a gia_tri cell
 * writes the value back through an UPDATE on the table named in the configuration's parameter
 * column, then copies it into matching rows of both sub tables. Ctrl+R reruns the command GenSql
 * last built, so GenSql must run before any reload. Ctrl+L brings back the same filter dialog,
 * which is hidden instead of closed, and handlers share state through static fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Markup;
using System.ComponentModel;
using System.Windows.Media;
using SmReport;

namespace TNCNTK1_TT92
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Result of the last run of cmdQuery. Show exits when the first run returns null or no
        /// tables, and a reload that returns null keeps the current one.
        /// </summary>
        private static DataSet dsTNCNTK1;
        /// <summary>
        /// Configuration row for the menu command, read once in Show. Its columns supply the browse
        /// templates, titles, procedure name, parameter, report file and F4 dialog titles.
        /// </summary>
        private static DataRow drCommandInfo;
        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// One-row header table built in Show and copied into every F7 report dataset. Its column
        /// order must match the positional Rows.Add in Show.
        /// </summary>
        private static DataTable dtInfo;
        /// <summary>
        /// Main result table (index 0) shown in the grid; Ctrl+R replaces it with the first table
        /// of the new result.
        /// </summary>
        public static System.Data.DataTable dtTNCNTK1;
        /// <summary>
        /// dtSub1 and dtSub2 are result tables 1 and 2; they receive gia_tri edits and are sent to
        /// the report preview.
        /// </summary>
        public static System.Data.DataTable dtSub1;
        public static System.Data.DataTable dtSub2;
        /// <summary>
        /// Stored-procedure call built by GenSql and run again unchanged by Ctrl+R, so a reload
        /// repeats the filter of the last GenSql.
        /// </summary>
        private static SqlCommand cmdQuery;
        /// <summary>
        /// Filter dialog, created once in Show and reused by Ctrl+L.
        /// </summary>
        private Glthuetk1nALoc loc;
        public static string Ip_gia;
        public static string Ip_gia_nt;
        public static string Ip_tien;
        public static string Ip_tien_nt;
        public static string Ip_sl;


        /// <summary>
        /// Replaced with a fresh table in Show, which adds its columns and its single row; GenSql
        /// reads row 0 by column name.
        /// </summary>
        private static System.Data.DataTable dtFilter = new System.Data.DataTable("Filter");
        /// <summary>
        /// Home-currency code, overwritten in Show from option M_MA_NT0 and used in the report-form
        /// captions.
        /// </summary>
        public static string Ma_nt0 = "VND";
        public static string M_VERSION_HTKK = "";
        /// <summary>
        /// Written as the bosunglan value of the header row; Show itself does not change it.
        /// </summary>
        public static int nLanbosung = 0;
        private static string M_MST = "";

        /// <summary>
        /// Defaults kept when the registration table lacks rows 5 and 6.
        /// </summary>
        private static string M_DIA_CHI = "Liên hệ với Northwind để biết thêm chi tiết";
        private static string M_DIA_CHI2 = "Liên hệ với Northwind để biết thêm chi tiết";

        private static string M_TINH_THANH = "";
        private static string M_QUAN_HUYEN = "";
        private static string M_PHONE = "";
        private static string M_FAX = "";
        private static string M_EMAIL = "";

        public static string K_XML = "";

        public static int Bo_sung = 0;

        /// <summary>
        /// Nam1, Ky1 and Ky2 are copied from the filter row by GenSql; Nam1 and Ky2 also date the
        /// header row.
        /// </summary>
        public static int Nam1, Ky1, Ky2, qui;
        public static string sParam = "";
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// M_ngay_ct1 and M_ngay_ct2 hold the parsed text of the dialog's date boxes, while the
        /// procedure's date range comes from Nam1, Ky1 and Ky2 instead.
        /// </summary>
        public static DateTime M_ngay_ct1, M_ngay_ct2;
        public StartUp()
        {

        }
        [ValueConversion(typeof(string), typeof(Boolean))]
        private class KindConvrter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null || value is DBNull) return false;
                return value.ToString().Trim() != "2";
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null || value is DBNull) return "0";
                return value.ToString();
            }
        }
        /// <summary>
        /// Sets Namespace before Show, which performs the whole flow and returns only after the
        /// browse window closes or the user cancels.
        /// </summary>
        public override void Run()
        {
            Namespace = "TNCNTK1_TT92";
            Show(Menu_Id);
        }

        static string templateFields;

        /// <summary>
        /// Column template for FormBrowse, chosen from Vbrowse1 or Ebrowse1 by M_LAN; being static,
        /// it is shared by every instance.
        /// </summary>
        public static string TemplateFields
        {
            get { return templateFields; }
            set { templateFields = value; }
        }


        /// <summary>
        /// Works in a fixed order: it loads the configuration and options, builds the header and
        /// filter tables, shows the filter dialog, runs the query, and opens the browse grid,
        /// blocking in its ShowDialog. Cancelling the dialog or getting an empty result ends the
        /// method early. Either case also shuts the application down unless the current process is
        /// named ZalnoVel.
        /// </summary>
        void Show(string id)
        {

            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, id);
            // M_LAN "V" selects the Vietnamese column set; any other value uses the English
            // columns.
            if (M_LAN == "V")
                TemplateFields = drCommandInfo["Vbrowse1"].ToString();
            else
                TemplateFields = drCommandInfo["Ebrowse1"].ToString();

            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            string ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            M_MST = SysObj.GetOption("M_MA_THUE").ToString();
            // Registration rows are read by position. With fewer than seven rows the index throws,
            // the message goes to debug output, and the default addresses stay.
            try
            {
                DataTable dtCustomer = SysObj.GetRegInfo();
                M_DIA_CHI = dtCustomer.Rows[5]["content"].ToString();
                M_DIA_CHI2 = dtCustomer.Rows[6]["content"].ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }

            // Options read with ToString need a non-null value, while the direct (string) casts on
            // nearby lines keep a null option as null.
            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_VERSION_HTKK = (string)SysObj.GetOption("M_VERSION_HTKK");
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = SysObj.GetOption("M_PHONE").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();
            Ip_gia = (string)SysObj.GetOption("M_IP_GIA");
            Ip_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
            Ip_tien = (string)SysObj.GetOption("M_IP_TIEN");
            Ip_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
            Ip_sl = (string)SysObj.GetOption("M_IP_SL");

            // Columns are added in the order that the positional Rows.Add later in Show fills
            // them; ngay1 and ngay2 get no value there and stay DBNull.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new System.Data.DataColumn("ngay_ct", typeof(System.DateTime)));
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
            dtInfo.Columns.Add("ky1", typeof(int));
            dtInfo.Columns.Add("ky2", typeof(int));
            dtInfo.Columns.Add("qui", typeof(int));
            dtInfo.Columns.Add("nam", typeof(int));
            dtInfo.Columns.Add("ngay1", typeof(DateTime));
            dtInfo.Columns.Add("ngay2", typeof(DateTime));


            // The filter table is rebuilt on each Show and handed to the dialog as its
            // DataContext.
            dtFilter = new System.Data.DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("ma_bp", typeof(string));
            dtFilter.Columns.Add("mau_bc", typeof(int));

            // Months default to 1 if reading fails, and an empty variable means the current month.
            // Example: M_THANG1 = "3" and an empty M_THANG2 in June give ky1 = 3 and ky2 = 6. A
            // conversion error is logged and whatever was already assigned is kept.
            int iKy1 = 1, iKy2 = 1;
            try
            {
                var v1 = SysObj.GetSysVar("M_THANG1");
                var v2 = SysObj.GetSysVar("M_THANG2");
                iKy1 = v1.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(v1);
                iKy2 = v2.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(v2);
            }
            catch (Exception ex_f)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex_f);
            }
                       


            // Values follow the column order: ky1, nam1 = current year, ky2, an empty ma_bp, and
            // mau_bc = 1.
            dtFilter.Rows.Add(iKy1, DateTime.Now.Year, iKy2, "", 1);

            // XuLy gives the dialog a reference to this object.
            loc = new Glthuetk1nALoc();
            loc.DisplayLanguage = M_LAN;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            loc.XuLy = this;
            // Value "1" is labelled with the home currency and "2" with foreign currency. The
            // chosen value is sent as @Mau_VND_NT by GenSql, and "1" is preselected.
            List<ComboBoxDataItem> mau = new List<ComboBoxDataItem>();
            mau.Add(new ComboBoxDataItem("1", M_LAN == "V" ? "Mẫu " + Ma_nt0 : "Form " + Ma_nt0));
            mau.Add(new ComboBoxDataItem("2", M_LAN == "V" ? "Mẫu ngoại tệ" : "Form Fc"));
            loc.cboMauBc.ItemsSource = mau;
            loc.cboMauBc.DisplayMemberPath = "DisplayText";
            loc.cboMauBc.ValuePath = "Value";
            loc.cboMauBc.Value = "1";
            loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
           
            // Title2 overrides Title when M_LAN is not V.
            if (M_LAN != "V")
                loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            LorlaNor.SysFunc.LoadIcon(loc);
            // ShowDialog returns false on cancel. The application is then shut down unless hosted
            // in a process named ZalnoVel, and the method returns either way.
            if (loc.ShowDialog() == false)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }

            // sParam names the template table; it is passed as @TableMau and used as the UPDATE
            // target when gia_tri is edited.
            sParam = drCommandInfo["parameter"].ToString();
            GenSql();
            dsTNCNTK1 = SysObj.ExcuteReader(cmdQuery);
            // Only null or zero tables is checked here, and the next lines index tables 1 and 2,
            // so the procedure has to return at least three tables.
            if (dsTNCNTK1 == null || dsTNCNTK1.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }

            dtTNCNTK1 = dsTNCNTK1.Tables[0];         

            dtSub1 = dsTNCNTK1.Tables[1];
            dtSub2 = dsTNCNTK1.Tables[2];
            
            // Adding works because dtFilter was created in this call and so belongs to no other
            // DataSet, which ADO.NET requires.
            dsTNCNTK1.Tables.Add(dtFilter);
            // Header date is the first day of month Ky2 in year Nam1; for example, Ky2 = 3 gives
            // the 1st of March.
            DateTime d = new DateTime(Nam1, Ky2, 1);
            dtInfo.Rows.Add(d, ten_gd, ten_ktt, nLanbosung, M_MST, M_DIA_CHI,M_DIA_CHI2, M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL, Ky1, Ky2, qui, Nam1);
            nmau_bc = 0;
            // Recomputed with the same rule as at the start of Show before being passed to
            // FormBrowse.
            TemplateFields = "";
            if (M_LAN == "V")
                TemplateFields = drCommandInfo["Vbrowse1"].ToString();
            else
                TemplateFields = drCommandInfo["Ebrowse1"].ToString();

                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtTNCNTK1.DefaultView, TemplateFields);
            // F4 opens the F4 dialog, F7 previews the report and Ctrl+R reloads. Ctrl+L uses the
            // Ctrl+R delegate type to reopen the filter dialog.
            oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            // Edit write-back is attached only if a sub table had rows in the first result; later
            // reloads neither add nor remove this handler.
            if (dtSub1.Rows.Count > 0 || dtSub2.Rows.Count > 0)
                oBrowse.DataGrid.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(DataGrid_EditModeEnded);

            // The Export XML button is added only when the browse toolbar contains an element
            // named tbReport.
            object objReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (objReport != null)
            {
                System.Windows.Controls.ToolBar tbView = objReport as System.Windows.Controls.ToolBar;

                ToolBarButton exportXml = new ToolBarButton();
                exportXml.BorderBrush = System.Windows.Media.Brushes.Transparent;
                exportXml.Name = "btnF4";
                exportXml.Text = "Xuất XML";
                exportXml.ToolTip = "F4";
                exportXml.ImagePath = "Images\\AddNew.png";
                exportXml.Click += new RoutedEventHandler(exportXml_Click);
                // Inserting at index 2 shifts the former items 2 and 3 to positions 3 and 4, which
                // are then hidden, so the new button takes their place.
                tbView.Items.Insert(2, exportXml);
                (tbView.Items[3] as ToolBarButton).Visibility = System.Windows.Visibility.Collapsed;
                (tbView.Items[4] as ToolBarButton).Visibility = System.Windows.Visibility.Collapsed;
            }
            

            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
           
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            oBrowse.frmBrw.LanguageID = "tncntk1Browse";
            // Blocks until the browse window closes, and every handler wired above runs during
            // this call.
            oBrowse.ShowDialog();
           
        }

        

        /// <summary>
        /// The four caption properties return Vietnamese text when M_LAN is "V" and English
        /// otherwise, and are read at call time.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                return (M_LAN == "V") ? "Ngoại tệ" : "Fc";
            }
        }

        public static string ReportTypeCaption
        {
            get
            {
                return (M_LAN == "V") ? "Mẫu " + Ma_nt0 + "/Ngoại tệ" : "Report form " + Ma_nt0 + "/Fc";
            }
        }

        public static string Bu_tru0
        {
            get
            {
                return (M_LAN == "V") ? "Không" : "No";
            }
        }
        public static string Bu_tru1
        {
            get
            {
                return (M_LAN == "V") ? "Có" : "Yes";
            }
        }

        /// <summary>
        /// Shows the existing filter dialog modelessly with isFirstLoad cleared, so its current
        /// filter row is kept.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = System.Windows.Visibility.Visible;
            // Background priority defers the focus until the dialog has been shown and laid out.
            loc.Dispatcher.BeginInvoke(new Action(() => { loc.txtYear1.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
            // Closing is cancelled and the dialog hidden, so the same instance and its filter row
            // survive for the next Ctrl+L.
            loc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true; loc.Visibility = System.Windows.Visibility.Hidden;
            };
        }


        /// <summary>
        /// Acts only when a gia_tri cell actually changed. It saves the new value to the database
        /// first, then to the in-memory sub tables, and the grid row already holds the value
        /// through its binding.
        /// </summary>
        void DataGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (e.Cell.IsDataChanged)
            {
                if (e.Cell.Field.Name.Equals("gia_tri"))//Cập nhật bảng mẫu và dtSub
                {
                    DataRowView drv = e.Cell.Record.DataItem as DataRowView;
                    SqlCommand cmd = new SqlCommand();
                    // Doubling "]" keeps the name inside one bracketed identifier; for example,
                    // sParam "a]b" becomes [a]]b].
                    cmd.CommandText = "Update [" + sParam.Replace("]", "]]") + "] SET gia_tri = @gia_tri WHERE ma_so LIKE @ma_so";
                    cmd.Parameters.Add("@gia_tri", SqlDbType.Decimal).Value = e.Cell.Value;
                    // ma_so is trimmed and compared with LIKE, so a code containing % or _ matches
                    // more than one row.
                    cmd.Parameters.Add("@ma_so", SqlDbType.VarChar).Value = drv["ma_so"].ToString().Trim();
                    SysObj.ExcuteNonQuery(cmd);

                    DataRow[] selectedRows;
                   
                    // Mirrors the value into both sub tables using the same LIKE match, so a later
                    // F7 preview shows it without a reload.
                    if (dtSub1.Rows.Count > 0)
                    {
                        selectedRows = dtSub1.Select("ma_so LIKE '" + drv["ma_so"].ToString().Trim() + "'");
                        if (selectedRows.Length > 0)
                        {
                            foreach (DataRow eachRow in selectedRows)
                                eachRow["gia_tri"] = e.Cell.Value;
                        }
                    }
                    if (dtSub2.Rows.Count > 0)
                    {
                        selectedRows = dtSub2.Select("ma_so LIKE '" + drv["ma_so"].ToString().Trim() + "'");
                        if (selectedRows.Length > 0)
                        {
                            foreach (DataRow eachRow in selectedRows)
                                eachRow["gia_tri"] = e.Cell.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds cmdQuery from the filter row and dialog controls without running it; Show and
        /// Ctrl+R run it.
        /// </summary>
        public void GenSql()
        {
            // Parsed with the current culture; bad text throws FormatException before the command
            // is built.
            M_ngay_ct2 = DateTime.Parse(loc.txtNgay_ct2.Text.Trim().ToString());
            M_ngay_ct1 = DateTime.Parse(loc.txtNgay_ct1.Text.Trim().ToString());
            Nam1 = (int)dtFilter.Rows[0]["nam1"];
            Ky1 = (int)dtFilter.Rows[0]["ky1"];
            Ky2 = (int)dtFilter.Rows[0]["ky2"];
            string bp = dtFilter.Rows[0]["ma_bp"].ToString();
            // The range covers whole months. For example, Ky1 = 1 and Ky2 = 3 give the 1st of
            // January to 31 March, and DaysInMonth supplies 28 or 29 for February. A month outside
            // 1..12 makes the DateTime constructor throw.
            DateTime monCtungay = new DateTime(Nam1, Ky1, 1);
            DateTime monDenNgay = new DateTime(Nam1, Ky2, DateTime.DaysInMonth(Nam1, Ky2));
            // A new command on every call, so parameters from the previous run, including
            // @Advance, are not carried over.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", monCtungay);
            cmdQuery.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", monDenNgay);
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
            cmdQuery.Parameters.Add("@Mau_VND_NT", SqlDbType.VarChar).Value = loc.cboMauBc.Value.ToString();
            cmdQuery.Parameters.Add("@TableMau", SqlDbType.VarChar).Value = sParam;
            cmdQuery.Parameters.Add("@ma_bpns", SqlDbType.VarChar).Value = bp;
            // @Advance is sent only for a non-empty filter that does not contain "1=1" anywhere;
            // otherwise the procedure receives no such parameter.
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
        }
        /// <summary>
        /// Reruns cmdQuery unchanged and rebinds only table 0 to the grid, keeping the current data
        /// if the call returns null.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)//Load lại dữ liệu
        {
            int active_index = 0;
            if (oBrowse.DataGrid.ActiveRecord != null)
                active_index = oBrowse.DataGrid.ActiveRecord.Index;
            DataSet results = SysObj.ExcuteReader(cmdQuery);
            if (dsTNCNTK1 == null || results == null)
                return;
            dsTNCNTK1 = results;           
            dtTNCNTK1 = dsTNCNTK1.Tables[0];
            oBrowse.DataGrid.DataSource = dtTNCNTK1.DefaultView;
            // Restores the old position only while it still exists; for example, index 5 with only
            // 3 new records leaves the grid's default record active.
            if (active_index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[active_index];
            oBrowse.SetActiveRecord();
        }
        /// <summary>
        /// The toolbar button reuses the F4 handler, which ignores its arguments, so null is
        /// passed.
        /// </summary>
        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }
        void oBrowse_F4(object sender, EventArgs e)
        {
            // This local loc hides the filter-dialog field of the same name inside this method.
            Glthuetk1nAF4 loc = new Glthuetk1nAF4();
            if (M_LAN == "V")
                loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());

            loc.ShowDialog();
        }

        /// <summary>
        /// Registers the styling handler once, then unsubscribes itself so further Loaded events do
        /// not stack more handlers.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = sender as BasicGridView;
            // Runs after every change of the records in view and restyles all records, since
            // presenters of newly shown records start without these settings.
            grid.RecordsInViewChanged += delegate(object s, RecordsInViewChangedEventArgs args)
                        {
                            for (int i = 0; i < grid.Records.Count; i++)
                            {
                                DataRecord rec = grid.Records[i] as DataRecord;
                                //dat font
                                if (rec != null)
                                {
                                    RecordPresenter rp = RecordPresenter.FromRecord(rec);
                                    // RecordPresenter.FromRecord can return null, in which case
                                    // the font is left alone; a bold value of "1" gives bold,
                                    // anything else normal.
                                    if (rp != null && rec.RecordType == RecordType.DataRecord)
                                    if ((rec.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                    {   
                                        rp.FontWeight = FontWeights.Bold;
                                    }
                                    else
                                    {
                                        rp.FontWeight = FontWeights.Normal;
                                    }
                                }
                                //kind = 2 gia_tri is editable
                                DataRowView drv = rec.DataItem as DataRowView;
                                // Rows whose kind is "2" get their gia_tri numeric editor switched
                                // out of read-only, which lets EditModeEnded see edits on them.
                                if (drv["kind"].ToString().Equals("2")){
                                    /* this cell contains the value */
                                    var cell = rec.Cells["gia_tri"];
                                    if (cell != null)
                                    {
                                        CellValuePresenter presenter = CellValuePresenter.FromCell(cell);

                                        if (presenter != null)
                                        {
                                            XamNumericEditor numericeditor = presenter.Editor as XamNumericEditor;
                                            if (numericeditor != null)
                                            {
                                                numericeditor.IsReadOnly = false;
                                            }
                                        }
                                    }
                                }
                            }
                        };
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            DataRecord dataRecord = oBrowse.ActiveRecord;
            DataTable dtCurrent = dtTNCNTK1.Clone();
            dtCurrent.Rows.Add((dataRecord.DataItem as DataRowView).Row.ItemArray);
            Glthuetk1nAF3 loc = new Glthuetk1nAF3();
            if (M_LAN != "V")
            { loc.Title = "Edit"; dtCurrent.Rows[0]["chi_tieu"] = dtCurrent.Rows[0]["chi_tieu2"]; }
            loc.DataContext = dtCurrent;
            if (loc.ShowDialog() == false)
                return;
            UpdateTax(dtCurrent.Rows[0]);
            (dataRecord.DataItem as DataRowView).Row.ItemArray = dtCurrent.Rows[0].ItemArray;
        }

        void UpdateTax(DataRow dataRow)
        {
            
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

       

        /// <summary>
        /// Builds a fresh DataSet for each preview in the order header, main, sub 1, sub 2. ToTable
        /// copies each view's visible rows, so the report matches the grid's current filter and
        /// sort.
        /// </summary>
        void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            ds.Tables.Add(dtTNCNTK1.DefaultView.ToTable());
            ds.Tables.Add(dtSub1.DefaultView.ToTable());
            ds.Tables.Add(dtSub2.DefaultView.ToTable());

            // Receives the dataset by reference together with the browse grid and the name
            // "TableTNCNTK1".
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "TableTNCNTK1");

            rm.Preview(ds);
        }

        /// <summary>
        /// Reports on debug output each listed field missing from the table. It returns silently
        /// for a null or column-less table or an empty list, and never throws or changes the data.
        /// </summary>
        public static void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return;
            if (fieldList == null || fieldList.Length == 0)
                return;

            DataColumnCollection columns = data.Columns;            
            // Items are separated by ";" and only the part before ":" is checked. For example,
            // "ma_so:X;abc:Y" on a table without abc writes "Column abc is invalid.", and a
            // trailing ";" yields an empty name that is reported as well.
            string[] fields = fieldList.Split(";".ToCharArray());
            string[] pair;
            foreach (string item in fields)
            {
                pair = item.Split(":".ToCharArray());
                if (!columns.Contains(pair[0]))
                    Debug.WriteLine(string.Format("Column {0} is invalid.", pair[0]));
            }
        }

        void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();

            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            int old_index = oBrowse.DataGrid.ActiveRecord.Index;
            DataRow[] selectedRows = dtTNCNTK1.Select("tag = true");
            if (!selectedRows.Any())
            {
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                return;
            }
            string selection = "";
            foreach (DataRow row in selectedRows)
                selection += "," + ((long)row["recno"]).ToString("000");
            selection = selection.Substring(1);
            Debug.WriteLine(selection);

            DataSet results = SysObj.ExcuteReader(cmdQuery);

            if (dsTNCNTK1 == null || results == null)
            {
			    if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                return;
            }
            dsTNCNTK1 = results;           
            dtTNCNTK1 = dsTNCNTK1.Tables[0];
            dtSub1 = dsTNCNTK1.Tables[1];
            dtSub2 = dsTNCNTK1.Tables[2];
            oBrowse.DataGrid.DataSource = dtTNCNTK1.DefaultView;
            if (oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// When the grid has a tag field, it is edited as a Boolean through a check editor; the
        /// lookup by name runs only after the loop confirms the field exists.
        /// </summary>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            bool bContainField = false;
            foreach (Field column in oBrowse.DataGrid.FieldLayouts[0].Fields)
            {
                if (column.Name.Equals("tag"))
                    bContainField = true;
            }
            if (bContainField)
            {
                Field fsl = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
                fsl.Settings.EditAsType = typeof(System.Boolean);
                fsl.Settings.EditorType = typeof(XamCheckEditor);
                fsl.Settings.AllowEdit = true;
            }
        }

        void SelectEntry()
        {
            DataRecord dataRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dataRecord == null || dataRecord.RecordType != RecordType.DataRecord)
                return;
            Cell cellTag = dataRecord.Cells["tag"];
            if (cellTag.Value == null || cellTag.Value is DBNull)
                cellTag.Value = false;
            else
                cellTag.Value = !(Boolean)cellTag.Value;
        }

        void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord dataRecord = oBrowse.DataGrid.Records[i] as DataRecord;
                dataRecord.Cells["tag"].Value = tag;
                dataRecord.Cells["tag"].EndEditMode();
                dataRecord.Update();
            }
        }
        int nmau_bc = 0;
    }
}
