using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace Glthuetk2TT119
{
    /// <summary>
    /// The 02/GTGT declaration (TT119), in the pattern of the family's StartUp
    /// (484_Glthuetk2TT80): Run reads the command and the options, shows the filter, runs the
    /// command's procedure with the periods, the unit and the advanced filter as parameters and
    /// shows the lines in the browse; F4 (and Xuất XML) opens the XML export Glthuetk2nAF4, F7
    /// prints, Ctrl+R reruns, Ctrl+L reopens the filter.
    /// </summary>
    public class StartUp : StartupBase
    {
        private static DataRow drCommandInfo;
        private static DataTable dtInfo;
        private static DataTable dtFilter;
        private static DataSet dsGlthuetk2tt156;
        private static SqlCommand cmdQuery;
        public static FormBrowse oBrowse;
        public static DataTable dtGlthuetk2tt156;

        public static int nLanbosung = 0;
        public static string nMaHS = "";
        public static string K_XML = "";
        public static string M_VERSION_HTKK = "";
        public static string M_VER_HTKK_NEW = "";
        public static int Nam1, Ky1, Nam2, Ky2;

        private static string _ten_gd, _ten_ktt, M_MST;
        public static Glthuetk2nALoc loc;

        public override void Run()
        {
            Namespace = "Glthuetk2TT119";
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                return;

            _ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            _ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            M_MST = SysObj.GetOption("M_MA_THUE").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();
            M_VERSION_HTKK = SysObj.GetOption("M_VERSION_HTKK").ToString();
            M_VER_HTKK_NEW = SysObj.GetOption("M_VER_HTKK_NEW").ToString();

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ctbd", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("bosunglan");
            dtInfo.Columns.Add("M_MST");
            dtInfo.Columns.Add("Ma_hs_da");

            // The filter opens on the current month of the current year.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("nam2", typeof(int));
            dtFilter.Rows.Add(DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Year);

            loc = new Glthuetk2nALoc();
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            loc.XuLy = this;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString());
            SysFunc.LoadIcon(loc);
            if (!loc.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }

            GenSql();
            dsGlthuetk2tt156 = SysObj.ExcuteReader(cmdQuery);
            if (dsGlthuetk2tt156 == null || dsGlthuetk2tt156.Tables.Count == 0)
                return;
            dtGlthuetk2tt156 = dsGlthuetk2tt156.Tables[0];

            oBrowse = new FormBrowse(SysObj, dtGlthuetk2tt156.DefaultView, GetStringBrowse());
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

            object tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tb != null)
            {
                ToolBarButton btnExportXml = new ToolBarButton();
                btnExportXml.BorderBrush = Brushes.Transparent;
                btnExportXml.Name = "btnF4";
                btnExportXml.Text = "Xuất XML";
                btnExportXml.ToolTip = "F4";
                btnExportXml.ImagePath = @"Images\AddNew.png";
                btnExportXml.Click += new RoutedEventHandler(exportXml_Click);
                (tb as System.Windows.Controls.ToolBar).Items.Insert(2, btnExportXml);
            }

            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "Glthuetk2TT119Browse";
            oBrowse.ShowDialog();
        }

        /// <summary>The command's first browse layout for the VND form, the second for foreign currency.</summary>
        private static string GetStringBrowse()
        {
            bool fc = loc.cbmau_bc.Value != null && loc.cbmau_bc.Value.ToString() == "1";
            string col = (M_LAN == "V" ? "Vbrowse" : "Ebrowse") + (fc ? "2" : "1");
            return drCommandInfo[col].ToString().Split('|')[0];
        }

        /// <summary>Builds the query from the filter; the values go in as parameters.</summary>
        public void GenSql()
        {
            Ky1 = Convert.ToInt32(dtFilter.Rows[0]["ky1"]);
            Ky2 = Convert.ToInt32(dtFilter.Rows[0]["ky2"]);
            Nam2 = Convert.ToInt32(dtFilter.Rows[0]["nam2"]);
            Nam1 = Nam2;

            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(NgayTC.StartOfPeriod(Nam1, Ky1), NgayTC.EndOfPeriod(Nam2, Ky2), _ten_gd, _ten_ktt, nLanbosung, M_MST, nMaHS);

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@ReCall", SqlDbType.VarChar).Value = "*";
            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
            string advance = loc.AdvanceFilter;
            if (advance != null && advance.Length > 0 && advance.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advance;
        }

        /// <summary>Reruns the last query and rebinds the grid with the chosen layout.</summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (dsGlthuetk2tt156 == null || ds == null || ds.Tables.Count == 0)
                return;
            dsGlthuetk2tt156 = ds;
            dtGlthuetk2tt156 = ds.Tables[0];

            string sFields = GetStringBrowse();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, sFields, dtGlthuetk2tt156);
            oBrowse.DataGrid.FieldLayouts.Add(fl);
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, sFields);
            oBrowse.DataGrid.DataSource = dtGlthuetk2tt156.DefaultView;
            oBrowse.SetActiveRecord();
        }

        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
        }

        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk2nAF4 frm = new Glthuetk2nAF4();
            frm.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Bar" : "Bar2"].ToString().Trim());
            frm.ShowDialog();
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oMan = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            ds.Tables.Add(dtGlthuetk2tt156.DefaultView.ToTable());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "TableTT156");
            oMan.Preview(ds);
        }

        /// <summary>Rows whose bold column is 1 are shown bold.</summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record == null || record.RecordType != RecordType.DataRecord)
                        continue;
                    RecordPresenter rp = RecordPresenter.FromRecord(record);
                    if (rp != null && (record.DataItem as DataRowView).Row.Table.Columns.Contains("bold"))
                        rp.FontWeight = (record.DataItem as DataRowView)["bold"].ToString().Equals("1") ? FontWeights.Bold : FontWeights.Normal;
                }
            };
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }
    }
}
