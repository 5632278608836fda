/*
 * Runs a tax report screen: it reads command settings and company options into static fields,
 * shows a filter dialog bound to the one-row dtFilter table, runs the stored procedure named in
 * the command row, and opens a FormBrowse grid on the first result table. Keyboard handlers then
 * work on that grid. F3 edits one row and writes the recomputed tax back to the database. F5 and
 * Ctrl+R rerun the shared cmdQuery with a different @ReCall value, Ctrl+L re-filters and rebuilds
 * the layout, and F7 previews a report from a header, detail and total table. Show must run first,
 * because every handler relies on the static command row, query and result table it sets up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace ZCGLTHUETK1TT80
{
    /// <summary>
    /// Entry class started through Run. Most of its state is static, so values from one Show call
    /// remain visible to later handlers and to the property getters below.
    /// </summary>
    public class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Dataset returned by the latest query. After Show, the filter table is also added to it
        /// as an extra table.
        /// </summary>
        private static DataSet dsZCGLTHUETK1TT80;
        /// <summary>
        /// Command settings row; supplies store_proc, the Vbrowse/Ebrowse templates, Title/Title2,
        /// Bar/Bar2 and rep_file.
        /// </summary>
        private static DataRow drCommandInfo;
        
        private FormBrowse oBrowse;
        /// <summary>
        /// One-row header table for the printed report, rebuilt by Show and Ctrl+L and copied into
        /// the F7 dataset.
        /// </summary>
        private static DataTable dtInfo;
        /// <summary>
        /// First table of the latest query and the source of the grid's view; F3 clones its schema,
        /// F7 copies it, and UpdateSummaryRow sums over its view.
        /// </summary>
        public static DataTable dtZCGLTHUETK1TT80;
        private static SqlCommand cmdQuery;
        /// <summary>
        /// Browse template split on '|'; only element 0 is used as the grid layout.
        /// </summary>
        private static string[] sFieldArrays;

        /// <summary>
        /// Period and year pairs read from the filter row; Ky2 and Nam2 also form the key of the
        /// database update in UpdateTax.
        /// </summary>
        public static int Nam1;
        public static int Ky1;
        public static int Nam2;
        public static int Ky2;
        public static DateTime lanps;
        public static DateTime M_ngay_ct0;
        public static String Ip_gia, Ip_gia_nt, Ip_tien, Ip_tien_nt, Ip_sl;

        public static string M_ma_nt0 = "VND";

        /// <summary>
        /// Supplement number taken from the filter's lanbosung column and copied into dtInfo's
        /// bosunglan column.
        /// </summary>
        public static int nLanbosung = 0;
        private static string M_MST = "";
        /// <summary>
        /// Placeholder address text that Show replaces with rows 5 and 6 of the registration info
        /// when those rows can be read.
        /// </summary>
        private static string M_DIA_CHI = "Liên hệ với Contoso để biết thêm chi tiết";
        private static string M_DIA_CHI2 = "Liên hệ với Contoso để biết thêm chi tiết";
        private static string M_TINH_THANH = "";
        private static string M_QUAN_HUYEN = "";
        private static string M_PHONE = "";
        private static string M_FAX = "";
        private static string M_EMAIL = "";
        public static string K_XML = "";
        private static string TemplateFields_;  


        /// <summary>
        /// Columns that UpdateSummaryRow totals into the summary row.
        /// </summary>
        public static List<string> monetaryCols = new List<string>() { "ds","ds_nt","thue","thue_nt"};

        /// <summary>
        /// Single-row table used as the filter dialog's DataContext; the dialog edits this row in
        /// place, and Ctrl+L reuses the same instance, so the previous choices reappear.
        /// </summary>
        private static DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// Selected report form from cbmau_bc: 0 picks the Vbrowse1/Ebrowse1 template, any other
        /// number picks Vbrowse2/Ebrowse2.
        /// </summary>
        private int nmau_bc = 0;


        #region Templates

        #region TemplateFields
        /// <summary>
        /// Set in Show from Vbrowse1 or Ebrowse1, whichever form the user later picks.
        /// </summary>
        public static string TemplateFields
        {
            get { return TemplateFields_; }
            set { TemplateFields_ = value; }
        }
        #endregion

        /// <summary>
        /// Converts a value to a boolean. Null or DBNull gives false, a trimmed "2" gives false,
        /// and anything else gives true. For example, " 2 " gives false and "1" gives true.
        /// </summary>
        [ValueConversion(typeof(string), typeof(bool))]
        class KindConvrter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || value is DBNull)
                    return false;
                else return value.ToString().Trim() != "2";
            }

            /// <summary>
            /// Maps null or DBNull back to "0"; any other value goes back as its ToString text, so
            /// true becomes "True".
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || value is DBNull)
                    return "0";
                else return value.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Sets the shared namespace before Show, then opens the screen for the current menu id.
        /// </summary>
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "ZCGLTHUETK1TT80";
            Show(JalroTra.StartupBase.Menu_Id);

        }

        /// <summary>
        /// Runs the whole first load: read the settings, show the filter dialog, query, build the
        /// header row, pick the template, then show the browse window modally.
        /// </summary>
        private void Show(string id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, id);
            TemplateFields = drCommandInfo[JalroTra.StartupBase.IsVie ? "Vbrowse1" : "Ebrowse1"].ToString();
            // Convert.ToDateTime throws if M_NGAY_KY1 is not a date, and nothing here catches it.
            M_ngay_ct0 = Convert.ToDateTime(JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
            M_ma_nt0 = (string)JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0");
            var M_TEN_GD = SysObj.GetOption("M_TEN_GD").ToString();
            var M_TEN_KTT = SysObj.GetOption("M_TEN_KTT").ToString();
            M_MST = SysObj.GetOption("M_MA_THUE").ToString();
            // If the registration table has fewer than seven rows, the indexer throws, the message
            // goes to debug output, and the placeholder addresses stay.
            try
            {
	            var dt = SysObj.GetRegInfo();
	            M_DIA_CHI = dt.Rows[5]["content"].ToString();
	            M_DIA_CHI2 = dt.Rows[6]["content"].ToString();
            }
            catch (Exception ex)
            {       
                Debug.WriteLine(ex.Message);  
            }
            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = SysObj.GetOption("M_PHONE").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();

            Ip_gia = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_GIA");
            Ip_gia_nt = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_GIA_NT");
            Ip_tien = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN");
            Ip_tien_nt = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT");
            Ip_sl = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_SL");

            // An empty command row ends Show before any dialog is shown.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                return;

            #region dtInfo
            dtInfo = new DataTable("tblInfo");
            // Column order matters: dtInfo.Rows.Add below passes values by position, three
            // DateTime columns first, then eleven string columns.
            AddBulkColumns<DateTime>(dtInfo, "ngay_ct", "ngay_ctbd", "ngay_phatsinh");
            AddBulkColumns(dtInfo, "ten_gd", "ten_ktt", "bosunglan", "M_MST", "M_DIA_CHI", "M_DIA_CHI2", "M_TINH_THANH", "M_QUAN_HUYEN", "M_PHONE", "M_FAX", "M_EMAIL");
            #endregion dtInfo

            #region dtFilter
            dtFilter = new DataTable("Filter");
            AddBulkColumns<int>(dtFilter, "ky1", "nam1", "ky2", "nam2", "lanbosung","mau_bc");
            // Both periods default to the current month; an empty M_THANG1 or M_THANG2 also falls
            // back to the current month, and a conversion error is logged while earlier
            // assignments stay.
            int KY_HN1 = 1, KY_HN2 = 1;
            DateTime ngay1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1),
                    ngay2 = ngay1;
            try
            {
                object KY_HNI1 = SysObj.GetSysVar("M_THANG1");
                object KY_HNI2 = SysObj.GetSysVar("M_THANG2");
                KY_HN1 = (KY_HNI1.ToString() == "") ? DateTime.Now.Month : Convert.ToInt16(KY_HNI1);
                KY_HN2 = (KY_HNI2.ToString() == "") ? DateTime.Now.Month : Convert.ToInt16(KY_HNI2);
                ngay1 = new DateTime(DateTime.Now.Year, KY_HN1, 1);
                ngay2 = new DateTime(DateTime.Now.Year, KY_HN2, 1);
            }
            catch (Exception ex)
            { ErrorLog.CatchMessage(ex); }


            // Values follow dtFilter's column order ky1, nam1, ky2, nam2, lanbosung, mau_bc; in
            // March this gives (3, year, 3, year, 0, 1).
            dtFilter.Rows.Add(KY_HN1, DateTime.Now.Year, KY_HN2, DateTime.Now.Year, 0, 1);
	        #endregion dtFilter
            Glthuetk1nALoc M = new Glthuetk1nALoc();
            M.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            M.DataContext = dtFilter;
            M.BindingSysObj = JalroTra.StartupBase.SysObj;
            M.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[JalroTra.StartupBase.IsVie ? "Title" : "Title2"].ToString());
            LorlaNor.SysFunc.LoadIcon(M);
            // Cancelling closes the application only when it is not running inside ZalnoVel.
            if (!(bool)M.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }
           
            // Reads back the values the dialog wrote into the shared filter row.
            Ky1 = (int)dtFilter.Rows[0]["ky1"];
            Nam1 = (int)dtFilter.Rows[0]["nam2"];
            Ky2 = (int)dtFilter.Rows[0]["ky2"];
            Nam2 = (int)dtFilter.Rows[0]["nam2"];
            nLanbosung = (int)dtFilter.Rows[0]["lanbosung"];


            // @ReCall is empty on a normal load; Ctrl+R sets it to "*", and F5 sets it to a list
            // of record numbers.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@ReCall", SqlDbType.VarChar).Value = "";
            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = M.txtMaDVCS.Text.Trim();
            // @Advance is added only for a non-empty filter that does not contain "1=1"; otherwise
            // the parameter is left off entirely.
            if (M.AdvanceFilter != null && M.AdvanceFilter.Length > 0 && M.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = M.AdvanceFilter;
	        
	        // A null result or a result with no tables ends the screen, and outside the ZalnoVel
	        // process it also shuts down the application.
	        dsZCGLTHUETK1TT80 = SysObj.ExcuteReader(cmdQuery);
            if (dsZCGLTHUETK1TT80 == null || dsZCGLTHUETK1TT80.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }
            else
            {
                dtZCGLTHUETK1TT80 = dsZCGLTHUETK1TT80.Tables[0];
                // Adds the filter table to the result dataset alongside the data table.
                dsZCGLTHUETK1TT80.Tables.Add(dtFilter);
            }
            DateTime ngay_psd, ngay_cti;
            // Both dates are period starts. ngay_ct gets the second period, and ngay_ctbd and
            // ngay_phatsinh get the first.
            ngay_psd = LorlaNor.NgayTC.StartOfPeriod(Nam1, Ky1);
            ngay_cti = LorlaNor.NgayTC.StartOfPeriod(Nam2, Ky2);

            #region dtInfo
            dtInfo.Rows.Add(ngay_cti, ngay_psd, ngay_psd, M_TEN_GD, M_TEN_KTT, nLanbosung, M_MST, M_DIA_CHI, M_DIA_CHI2,
                M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL);
            #endregion dtInfo

            nmau_bc = 0;
            // TryParse leaves 0 when the combo value is not an integer, so an unreadable choice
            // falls back to the first template.
            int.TryParse(((Infragistics.Windows.Editors.ValueEditor)M.cbmau_bc).Value.ToString(),out nmau_bc);

            if (JalroTra.StartupBase.M_LAN == "V")
                sFieldArrays = nmau_bc==0? drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = nmau_bc==0? drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string rawTemplate = sFieldArrays[0];
            
            // The grid shows the default view of the result table, so row edits made through it
            // land in dtZCGLTHUETK1TT80.
            oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, dtZCGLTHUETK1TT80.DefaultView, rawTemplate);
            oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += OBrowse_CTRL_L;
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            // Subscribes the handler that bolds summary rows once the grid is loaded.
            oBrowse.DataGrid.Loaded += DataGrid_Loaded;


            #region Ẩn toolbar
            // Hides btnDetail and btnOption, then inserts an Export XML button at index 2 that
            // opens the F4 dialog. After that insert, index 3 holds the item that was at index 2
            // before, and that item is relabelled.
            object ob = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            Debug.WriteLine(ob, "tbReport");
            if (ob != null)
            {
                ToolBar tl = ob as ToolBar;
                var tbNew = tl.Items.Cast<ToolBarButton>().Where(x => x.Name == "btnDetail").ToArray();
                if (tbNew.Length > 0) tbNew[0].Visibility = Visibility.Hidden;

                var tbEdit = tl.Items.Cast<ToolBarButton>().Where(x => x.Name == "btnOption").ToArray();
                if (tbEdit.Length > 0) tbEdit[0].Visibility = Visibility.Hidden;

                ToolBarButton tb7 = new ToolBarButton()
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnF4",
                    Text = "Xuất XML",
                    Text2 = "Export XML",
                    ToolTip = "F4",
                    ImagePath = @"Images\AddNew.png"
                };
                tb7.Click += ExportXml_Click;
                tl.Items.Insert(2, tb7);  // index -> F4

                // Tính
                (tl.Items[3] as ToolBarButton).Text = "Tính";
                (tl.Items[3] as ToolBarButton).Text2 = "Edit";

            }
            #endregion Ẩn toolbar

            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[JalroTra.StartupBase.IsVie ? "Title" : "Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "Zcglthuetk1TT80Browse";
            // Blocks until the browse window closes; every handler above runs while it is open.
            oBrowse.ShowDialog();
        }

        // Export XML -> F4
        private void ExportXml_Click(object sender, RoutedEventArgs e)
        {
            // Same action as pressing F4.
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Ctrl+L reopens the filter on the same dtFilter row. On OK it rebuilds the header row,
        /// picks the template, rebuilds the field layout and loads new data through GetData. Cancel
        /// leaves the grid as it was.
        /// </summary>
        private void OBrowse_CTRL_L(object sender, EventArgs e)
        {
            Glthuetk1nALoc M = new Glthuetk1nALoc();
            M.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            M.DataContext = dtFilter;
            M.BindingSysObj = JalroTra.StartupBase.SysObj;
            M.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[JalroTra.StartupBase.IsVie ? "Title" : "Title2"].ToString());
            LorlaNor.SysFunc.LoadIcon(M);
            if (!(bool)M.ShowDialog())
            {
                return;
            }

            Ky1 = (int)dtFilter.Rows[0]["ky1"];
            Nam1 = (int)dtFilter.Rows[0]["nam2"];
            Ky2 = (int)dtFilter.Rows[0]["ky2"];
            Nam2 = (int)dtFilter.Rows[0]["nam2"];
            nLanbosung = (int)dtFilter.Rows[0]["lanbosung"];

            M.Close();

            DateTime ngay_psd, ngay_cti;
            ngay_psd = LorlaNor.NgayTC.StartOfPeriod(Nam1, Ky1);
            ngay_cti = LorlaNor.NgayTC.StartOfPeriod(Nam2, Ky2);
            // Only the director and chief accountant names are read again; the address and contact
            // fields keep the values from Show.
            var M_TEN_GD = SysObj.GetOption("M_TEN_GD").ToString();
            var M_TEN_KTT = SysObj.GetOption("M_TEN_KTT").ToString();

            // Clearing first keeps dtInfo at exactly one row for the report.
            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(ngay_cti, ngay_psd, ngay_psd, M_TEN_GD, M_TEN_KTT, nLanbosung, M_MST, M_DIA_CHI, M_DIA_CHI2,
                M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL);
            nmau_bc = 0;
            int.TryParse(((Infragistics.Windows.Editors.ValueEditor)M.cbmau_bc).Value.ToString(), out nmau_bc);

            if (JalroTra.StartupBase.M_LAN == "V")
                sFieldArrays = nmau_bc == 0 ? drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = nmau_bc == 0 ? drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string rawTemplate = sFieldArrays[0];
            
                // delete column fields
            this.oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            // The new layout is built against the table from the previous load, because GetData
            // replaces dtZCGLTHUETK1TT80 only on the line after.
            oBrowse.DataGrid.FieldLayouts.Clear();
            var field = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, this.oBrowse.DataGrid as JalroTra.BasicGridView, rawTemplate, dtZCGLTHUETK1TT80);
            oBrowse.DataGrid.FieldLayouts.Add(field);
            LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, this.oBrowse.DataGrid as JalroTra.BasicGridView, rawTemplate);
            this.oBrowse.DataGrid.DataSource = GetData(M.txtMaDVCS.Text.Trim(), M.AdvanceFilter).DefaultView;
            // Summaries are cleared again after the data source changes, so UpdateSumaryFields
            // rebuilds them from the current template.
            this.oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// Rebuilds the shared cmdQuery from the current period fields and the given unit and
        /// filter, runs it, and stores the first table in dtZCGLTHUETK1TT80. Unlike Show, it does
        /// not add dtFilter to the dataset.
        /// </summary>
        public DataTable GetData(string maDvcs, string advFilter)
        {

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@ReCall", SqlDbType.VarChar).Value = "";
            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = maDvcs;
            if (advFilter != null && advFilter.Length > 0 && advFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advFilter;

            dsZCGLTHUETK1TT80 = SysObj.ExcuteReader(cmdQuery);
            if (dsZCGLTHUETK1TT80 == null || dsZCGLTHUETK1TT80.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                // A failed query gives an empty table, and outside ZalnoVel the application also
                // shuts down.
                return new DataTable();
            }
            else
            {
                dtZCGLTHUETK1TT80 = dsZCGLTHUETK1TT80.Tables[0];
                return dtZCGLTHUETK1TT80;
            }
        }

        /// <summary>
        /// Adds one column of type T for each name.
        /// </summary>
        private void AddBulkColumns<T>(DataTable dt, params string[] columns)
        {
            foreach (string col in columns)
                dt.Columns.Add(col, typeof(T));
        }

        /// <summary>
        /// Without a type, DataColumnCollection.Add creates string columns.
        /// </summary>
        private void AddBulkColumns(DataTable dt, params string[] columns)
        {
            foreach (string col in columns)
                dt.Columns.Add(col);
        }

        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int nCurRow = 0;
            if (oBrowse.DataGrid.ActiveRecord != null) nCurRow = oBrowse.DataGrid.ActiveRecord.Index;
            cmdQuery.Parameters["@ReCall"].Value = "*";
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            // A null result leaves the current data and grid untouched.
            if (dsZCGLTHUETK1TT80 == null || ds == null) return;

            dsZCGLTHUETK1TT80 = ds;
            dtZCGLTHUETK1TT80 = dsZCGLTHUETK1TT80.Tables[0];
            oBrowse.DataGrid.DataSource = dtZCGLTHUETK1TT80.DefaultView;
            if (nCurRow < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[nCurRow];

            this.oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Opens the F4 dialog, titled from Bar in Vietnamese mode and from Bar2 otherwise.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk1nAF4 f1 = new Glthuetk1nAF4();
            if (JalroTra.StartupBase.M_LAN == "V")
                f1.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                f1.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            f1.ShowDialog();
        }

        /// <summary>
        /// Attaches a RecordsInViewChanged handler that bolds summary rows (stt "3") and resets all
        /// other data rows to normal weight. Records that have no presenter are skipped.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as BasicGridView;

            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var rec = grid.Records[i] as DataRecord;
                    if (rec == null) continue;

                    RecordPresenter rp = RecordPresenter.FromRecord(rec);
                    if (rp == null) continue;
                    if (rec.RecordType == RecordType.DataRecord)
                        if (IsSummaryRow((rec.DataItem as DataRowView).Row))
                        {
                            rp.FontWeight = FontWeights.Bold;
                        }
                        else
                        {
                            rp.FontWeight = FontWeights.Normal;
                        }
                }
            };
            // Unsubscribing keeps the view handler from being attached again if the grid raises
            // Loaded once more.
            grid.Loaded -= DataGrid_Loaded;
        }

        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
        }

        /// <summary>
        /// F3 edits the active row in a dialog. Summary rows are refused. The row is copied into a
        /// one-row clone so that a cancelled dialog changes nothing.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            var rd = oBrowse.ActiveRecord;

            DataRow r = (rd.DataItem as DataRowView).Row;

            if (IsSummaryRow(r)) return;

            var dt = dtZCGLTHUETK1TT80.Clone();
            dt.Rows.Add((rd.DataItem as DataRowView).Row.ItemArray);
            var f1 = new Glthuetk1nAF3
            {
                DataContext = dt
            };
	        if (JalroTra.StartupBase.M_LAN != "V") { f1.Title = "Edit"; }

            if (!(bool) f1.ShowDialog()) return;

            // Order matters: the tax is recomputed and saved on the copy first, then the copy's
            // values overwrite the grid row, and only then is the summary row re-totalled from the
            // updated rows.
            UpdateTax(dt.Rows[0]);
            (rd.DataItem as DataRowView).Row.ItemArray = dt.Rows[0].ItemArray;
            UpdateSummaryRow();

        }

        /// <summary>
        /// Trims before comparing, so " 3" counts as a summary row but "03" does not.
        /// </summary>
        bool IsSummaryRow(DataRow r)
        {
            return r["stt"].ToString().Trim() == "3";
        }

        /// <summary>
        /// Totals each monetary column over rows with a non-blank ma_nhs into the first row with
        /// stt "3". For example, ds values of 100 and 250 give 350. It then saves that row through
        /// UpdateTax, which does not recompute tax for a summary row.
        /// </summary>
        void UpdateSummaryRow()
        {
            var dv = oBrowse.DataGrid.DataSource as DataView;
            var rows = dv.Cast<DataRowView>().Where(x => x["ma_nhs"].ToString().Trim() != "").ToArray();
            var last_row = dv.Cast<DataRowView>().Where(x => x["stt"].ToString().Trim() == "3").ToArray()[0];
            if (last_row == null) return;

            foreach (var col in monetaryCols)
                last_row[col] = rows.Sum(x =>  Sys.Data.TryToDec(x[col]));

            UpdateTax(last_row.Row);
        }

        /// <summary>
        /// Under en-US, GetThue's ToString and TryParse use '.' as the decimal separator; the
        /// finally block restores the previous culture even if the database call throws.
        /// </summary>
        void UpdateTax(DataRow dataRow)
        {
            var ci = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {

            object stt = dataRow["stt"];
            var ds = dataRow["ds"];
            var ds_nt = dataRow["ds_nt"];
            var suat = dataRow["thue_suat"];
            var thue = dataRow["thue"];
            var thue_nt = dataRow["thue_nt"];
            if (!IsSummaryRow(dataRow))
            {
                // A missing ds is written to the database as 0 with tax 0, but the row itself is
                // left unchanged.
                if (ds == null || ds is DBNull)
                { ds = 0; thue = 0; }
                else
                {
                    // Tax is the rounded percentage of ds. For example, ds 1234567 at rate 10
                    // gives 123456.7 before rounding to M_ROUND_GIA; the foreign-currency amount
                    // is rounded to M_ROUND_GIA_NT instead.
                    thue = LorlaNor.SysFunc.Round(GetThue(ds, suat), Sys.Var.M_ROUND_GIA);
                    thue_nt = LorlaNor.SysFunc.Round(GetThue(ds_nt, suat), Sys.Var.M_ROUND_GIA_NT);
                    dataRow["thue"] = thue;
                    dataRow["thue_nt"] = thue_nt;
                }
            }


            // The row to update is matched on the current Nam2, Ky2 and the row's stt, so the same
            // stt in another period is left untouched.
            var cmdUpdate = new SqlCommand("update Ctthuetk3tt80 set ds = @ds, thue = @thue, ds_nt = @ds_nt, thue_nt = @thue_nt where nam = @nam and ky = @ky and stt = @stt");
            cmdUpdate.Parameters.AddWithValue("@ds", ds ?? DBNull.Value);
            cmdUpdate.Parameters.AddWithValue("@thue", thue ?? DBNull.Value);
            cmdUpdate.Parameters.AddWithValue("@ds_nt", ds_nt ?? DBNull.Value);
            cmdUpdate.Parameters.AddWithValue("@thue_nt", thue_nt ?? DBNull.Value);
            cmdUpdate.Parameters.AddWithValue("@nam", Nam2);
            cmdUpdate.Parameters.AddWithValue("@ky", Ky2);
            cmdUpdate.Parameters.AddWithValue("@stt", stt ?? DBNull.Value);
            Debug.WriteLine(cmdUpdate.CommandText);
            SysObj.ExcuteNonQuery(cmdUpdate);
            }
            finally
            {

            Thread.CurrentThread.CurrentCulture = ci;
            }
        }

        decimal GetThue(object ds, object thue_suat)
        {
            // thue_suat is a percentage. For example, ds 1500000 at thue_suat 10 gives 1500000 *
            // 10 / 100 = 150000. A value that does not print as a number counts as 0.
            decimal nDs, nSuat;
            decimal.TryParse(ds.ToString(), out nDs);
            decimal.TryParse(thue_suat.ToString(), out nSuat);
            return nDs * nSuat / 100;
        }

        /// <summary>
        /// Ctrl+A tags all records and Ctrl+U untags them, and Space with no modifier toggles the
        /// active record. Modifiers must equal Control exactly, so Ctrl+Shift+A does nothing.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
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
        /// F7 previews rep_file with three tables in this order: a copy of dtInfo, the detail rows,
        /// and the tbSum totals.
        /// </summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager R1 = new ReportManager(JalroTra.StartupBase.SysObj, drCommandInfo["rep_file"].ToString());
	
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            var tbDetails = GetDetailsTable(dtZCGLTHUETK1TT80);
            ds.Tables.Add(tbDetails);
            ds.Tables.Add(GetSummaryTable(dtZCGLTHUETK1TT80,tbDetails));

            R1.Preview(ds);
        }

        DataTable GetDetailsTable(DataTable src)
        {
            // Copies the current result table and drops its final row; an empty table is returned
            // as an empty copy.
            DataTable dt = dtZCGLTHUETK1TT80.Copy();
            int last = dt.Rows.Count;
            if (last > 0)
                dt.Rows.RemoveAt(last - 1);

            return dt;
        }
    
        /// <summary>
        /// Returns a one-row table named tbSum with the same schema. Each decimal column holds the
        /// sum over the detail rows, and other columns are left unset. For example, thue values of
        /// 100 and 50 give 150.
        /// </summary>
        DataTable GetSummaryTable(DataTable src, DataTable tbDetails)
        {
            if (src == null || src.Rows.Count == 0) return new DataTable();
            var dt = src.Clone();
            dt.TableName = "tbSum";
            var dr = dt.NewRow();
            foreach (DataColumn col in dr.Table.Columns)
            {
                if (col.DataType != typeof (decimal))
                    continue;
                dr[col.ColumnName] = tbDetails.AsEnumerable().Sum(row => row.Field<decimal>(col.ColumnName));
            }
            dt.Rows.Add(dr);
            return dt;
        }
        

        /// <summary>
        /// F5 first commits the active cell and record, so a just-ticked tag reaches the table. It
        /// then reruns the query for the tagged rows only and activates the last record.
        /// </summary>
        private void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            int nCurRow = oBrowse.DataGrid.ActiveRecord != null ? oBrowse.DataGrid.ActiveRecord.Index : 0;
            // Row selection requires a boolean tag column, and the (long) unboxing requires recno
            // to be a 64-bit integer column.
            var rows = dtZCGLTHUETK1TT80.Select("tag = true");
            if (rows.Any())
            {
                string recall = "";
                foreach (var row in rows)
                    recall += "," + ((long)row["recno"]).ToString("000");
                recall = recall.Substring(1);
                Debug.WriteLine(recall);
                // @ReCall keeps this list after the call until Ctrl+R or another F5 overwrites it.
                cmdQuery.Parameters["@ReCall"].Value = recall;
                DataSet ds = SysObj.ExcuteReader(cmdQuery);

                if (dsZCGLTHUETK1TT80 == null || ds == null) 
                {
                    if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                }
                else
                {
                    dsZCGLTHUETK1TT80 = ds;
                    dtZCGLTHUETK1TT80 = dsZCGLTHUETK1TT80.Tables[0];
                    oBrowse.DataGrid.DataSource = dtZCGLTHUETK1TT80.DefaultView;
                    if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];

                    this.oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
            }
            else
            {
                if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
            }
        }

        /// <summary>
        /// Makes the tag field an editable checkbox backed by a boolean.
        /// </summary>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            var field = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            field.Settings.EditAsType = typeof(bool);
            field.Settings.EditorType = typeof(XamCheckEditor);
            field.Settings.AllowEdit = true;
        }

        /// <summary>
        /// Toggles the tag of the active data record. An empty cell becomes false rather than true,
        /// so the first Space on it sets false and the next sets true.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord rec = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;
            var cell = rec.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull) cell.Value = false;
            else cell.Value = !((bool)cell.Value);
        }

        /// <summary>
        /// Sets tag on every record, ending each cell edit and calling Update so the value is
        /// written into the underlying row before F5 reads it.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int iRecord = 0; iRecord < oBrowse.DataGrid.Records.Count; iRecord++)
            {
                var record = oBrowse.DataGrid.Records[iRecord] as DataRecord;
                record.Cells["tag"].Value = tag;
                record.Cells["tag"].EndEditMode();
                record.Update();
            }
        }

        #region FcCaption
        /// <summary>
        /// These caption properties return Vietnamese text when M_LAN is "V" and English text for
        /// any other value.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V") return "Ngoại tệ";
                else return "Fc";
            }
        }
        #endregion

        #region ReportTypeCaption
        public static string ReportTypeCaption
        {
            get
            {
                // With M_ma_nt0 "VND", the English caption reads "Report form VND/Fc".
                if (M_LAN == "V") return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
                else return "Report form " + M_ma_nt0 + "/Fc";
            }
        }
        #endregion

        public static string Bu_tru0
        {
            get
            {
                if (M_LAN == "V") return "Không";
                else return "No";
            }
        }

        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V") return "Có";
                else return "Yes";
            }
        }

        /// <summary>
        /// Splits fieldList on ';' and takes the part before ':' in each item as a column name.
        /// Missing columns are only written to debug output, and the table is not changed. For
        /// example, "ds:100;abc:50" logs "Column abc is invalid." when abc is absent.
        /// </summary>
        public static void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;
            DataColumnCollection cols = data.Columns;
            string[] strArr = fieldList.Split(";".ToCharArray());
            foreach (string item in strArr)
            {
                var arr = item.Split(":".ToCharArray());
                if (!cols.Contains(arr[0]))
                    Debug.WriteLine(string.Format("Column {0} is invalid.", arr[0]));

            }
        }

    }


}
