/*
 * Runs a tax report: Run calls Show, which reads the command's settings and company options,
 * builds a one-row header table, shows the filter dialog, runs the stored procedure and opens the
 * results in a browse grid. The process exits when the dialog is cancelled, when the query returns
 * nothing, or when the grid closes. The grid's keys open the XML export form (F4), a print preview
 * (F7), a re-query (Ctrl+R) and the filter dialog again (Ctrl+L). State is shared through static
 * fields: the dialog (loc), the command (cmdQuery), the header table (dtInfo) and the results.
 * GenSql must run before any query, because it builds cmdQuery from the dialog and refreshes
 * dtInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using DalnoLio;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using SmReport4;
using ToolBarButton = JalroTra.ToolBarButton;

namespace GLTHUETK5TT80
{
    public class StartUp : StartupBase
    {
        static DataSet dsGLTHUETK5TT80;
        /// <summary>
        /// The command's settings row, read by column name for titles, browse layouts, the stored
        /// procedure and the report file.
        /// </summary>
        static DataRow drCommandInfo;

        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Header data for printing: a single row of period dates, signatories, supplement number
        /// and company details.
        /// </summary>
        static DataTable dtInfo;
        static DataTable dtFilter = new DataTable("Filter");
        public static DataTable dtGLTHUETK5TT80;
        /// <summary>
        /// Rebuilt by GenSql and reused by every later query until GenSql runs again.
        /// </summary>
        static SqlCommand cmdQuery;
        static string[] sFieldArrays;
        public static GLTHUETK5TT80Loc loc;
        /// <summary>
        /// Written both by the dialog's OK handler and by GenSql.
        /// </summary>
        public static int Nam, Ky1, Ky2;
        public static int nLanbosung = 0;

        public static DateTime M_ngay_ct0;
        public static string _ten_gd, _ten_ktt;
        public override void Run()
        {
            StartupBase.Namespace = "GLTHUETK5TT80";
            Show(StartupBase.Menu_Id);

        }
        public static string TemplateFields { get; set; }
        private void Show(String id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(id);

            if (StartupBase.M_LAN == "V")
                TemplateFields = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray())[1];
            else
                TemplateFields = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray())[1];

            _ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            _ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = SysObj.GetOption("M_PHONE").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();
            M_VERSION_HTKK = (string)SysObj.GetOption("M_VERSION_HTKK");
            M_VER_HTKK_NEW = (string)SysObj.GetOption("M_VER_HTKK_NEW");
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;
            // The column order must match the value order in GenSql's Rows.Add.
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
            loc = new GLTHUETK5TT80Loc();
            loc.XuLy = this;

            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString());
            if (StartupBase.M_LAN != "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString());
            // ShowDialog returns true only after a validated OK.
            if (loc.ShowDialog() == false)
                Environment.Exit(0);

            GenSql();
            dsGLTHUETK5TT80 = Sql.ExcuteReader(cmdQuery);

            if (dsGLTHUETK5TT80 == null || dsGLTHUETK5TT80.Tables.Count == 0)
            {
                Environment.Exit(0);
                return;
            }
            dtGLTHUETK5TT80 = dsGLTHUETK5TT80.Tables[0];
     
            // An empty Filter table is added as the dataset's second table.
            dtFilter = new DataTable("Filter");
            dsGLTHUETK5TT80.Tables.Add(dtFilter);

            // The selected report template picks which browse layout, 1 or 2, is used.
            int indx = loc.cbmau_bc.SelectedIndex;

            string s = GetStringBrowse(indx);

            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(dtGLTHUETK5TT80.DefaultView, s);
        
            oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            InitToolbar();

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            if (StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "Glthuetk5TT80Browse";
            oBrowse.ShowDialog();

            Environment.Exit(0); 
        }
        private void InitToolbar()
        {
            // If the toolbar has no tbReport element, no XML button is added; F4 still works.
            object b = oBrowse.frmBrw.ToolBar.FindName("tbReport");

            if (b == null)
                return;
            ToolBar toolBar = b as ToolBar;
            ToolBarButton exportXml = new ToolBarButton();
            exportXml.BorderBrush = Brushes.Transparent;
            exportXml.Name = "btnF4";
            exportXml.Text = "Xuất XML";
            exportXml.ToolTip = "F4";
            exportXml.ImagePath = "Images\\AddNew.png";
            exportXml.Click += new RoutedEventHandler(exportXml_Click);
            // Inserting at position 2 needs the toolbar to already hold at least two items.
            toolBar.Items.Insert(2, exportXml);
        }
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, the dialog's OK handler itself calls GenSql and
            // oBrowse_CTRL_R.
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;

            loc.Dispatcher.BeginInvoke((Action)(() =>
                loc.txtYear2.Focus()
                ), System.Windows.Threading.DispatcherPriority.Background);

            // The close is cancelled and the window hidden, so the same dialog instance survives
            // and keeps its values for the next Ctrl+L.
            loc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
        }
        public void GenSql()
        {
            Ky1 = Convert.ToInt32(loc.txtPeriod1.Text.Trim());
            Ky2 = Convert.ToInt32(loc.txtPeriod2.Text.Trim());
            Nam = Convert.ToInt32(loc.txtYear2.Text.Trim());
            // The start date is the first day of the start period. For example, year 2024 with
            // periods 3 to 5 gives 2024-03-01. The end date is built as 2024-05-01, moved to
            // 2024-06-01, and then one day back to 2024-05-31.
            DateTime tuNgay = DateTime.Parse(loc.txtYear2.Text.Trim() + '/' + loc.txtPeriod1.Text.Trim() + "/1");
            DateTime denngay = new DateTime(Convert.ToInt32(loc.txtYear2.Text.Trim()), Convert.ToInt32(loc.txtPeriod2.Text.Trim()), 1);
            denngay = denngay.AddMonths(1);
            DateTime ngayCtnew = denngay.AddDays(-1);
            // Cleared first so dtInfo always holds exactly one row.
            dtInfo.Rows.Clear();
            // Registration data for the chosen unit code supplies the tax code and address
            // columns.
            ComInfo oReg = DalnoLio.Sys.RegInfo.LoadReginfo(loc.txtMaDVCS.Text.Trim());
 
            dtInfo.Rows.Add(tuNgay, ngayCtnew, _ten_gd, _ten_ktt, nLanbosung, oReg.M_MA_THUE, oReg.M_DIA_CHI, oReg.M_DIA_CHI2, M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL);
            // A new command is built each time; its parameters are read from the dialog's text,
            // not from the static period fields.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());

            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Year", SqlDbType.Int).Value = Convert.ToInt32(loc.txtYear2.Text.Trim());
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Convert.ToInt32(loc.txtPeriod2.Text.Trim());
            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Convert.ToInt32(loc.txtPeriod1.Text.Trim());
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
        }
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // If the re-query returns null, the current results and grid stay as they were.
            DataSet dsInput = Sql.ExcuteReader(cmdQuery);

            if (dsGLTHUETK5TT80 == null || dsInput == null) return;
            dsGLTHUETK5TT80 = dsInput;
            dtGLTHUETK5TT80 = dsGLTHUETK5TT80.Tables[0];
            // The grid is rebound to the new table's view so it shows the fresh rows.
            oBrowse.frmBrw.oBrowse.DataSource = dtGLTHUETK5TT80.DefaultView;
            oBrowse.SetActiveRecord();
        }
        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            // The toolbar button shares the F4 key's handler.
            oBrowse_F4(null, null);
        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
            GLTHUETK5TT80F4 frmF4 = new GLTHUETK5TT80F4();
            if (StartupBase.M_LAN == "V")
                frmF4.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                frmF4.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            frmF4.ShowDialog();
        }
        private void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager reportManager = new ReportManager(drCommandInfo["rep_file"].ToString());
            DataSet dsPrint = new DataSet();
            // Pending edits are committed before the data is copied for printing.
            dtGLTHUETK5TT80.AcceptChanges();

            // The print dataset holds the header row as table 0 and the rows of the current view,
            // with its sort and filter applied, as table 1.
            DataTable dtTemp1 = dtInfo.Copy();
            DataTable dtTemp = dtGLTHUETK5TT80.DefaultView.ToTable();
            dsPrint.Tables.Add(dtTemp1);
            dsPrint.Tables.Add(dtTemp);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsPrint, 1); //filter

            reportManager.Preview(dsPrint);
        }
        private string GetStringBrowse(int mau)
        {
            // Language "V" uses the V layouts and any other language the E layouts; template 0
            // selects layout 1 and any other index layout 2.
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
            // The first '|' segment is the browse field list; Show takes the second segment of
            // layout 1 as TemplateFields.
            string strBrowser = sFieldArrays[0];
            return strBrowser;
        }
        /// <summary>
        /// Filled from system options in Show and written into the dtInfo row by GenSql.
        /// </summary>
        static string M_TINH_THANH = "";
        static string M_QUAN_HUYEN = "";
        public static string M_VERSION_HTKK = "";
        public static string M_VER_HTKK_NEW = "";
        static string M_PHONE = "";
        static string M_FAX = "";
        static string M_EMAIL = "";
        public static string K_XML = "";

    }
}
