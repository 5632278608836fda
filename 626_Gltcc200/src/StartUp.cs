using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace Gltcc200
{
    /// <summary>
    /// Module entry of the business results statement (GLTCC200), after the family's v3 StartUp in
    /// 028_Gltcc99: the filter GltccLoc (current and comparison dates, print date, unit, VND/Fc
    /// form, template), the lines from the command's store_proc in a browse filtered to in_ck = 1,
    /// print (F7), HTKK export GltccF4 (F4), Ctrl+R reload and Ctrl+L filter again.
    /// </summary>
    public class StartUp : StartupBase
    {
        private DataSet dsGltcc;
        private DataRow drCommandInfo;
        private FormBrowse oBrowse;
        private SqlCommand cmdQuery;
        private DataTable dtFilter;
        private GltccLoc loc = null;
        private static string _ma_dvcs = "";

        public static DataTable dtInfo;
        public static DataTable dtGltcc;
        public static string K_XML = "";
        public static string M_TT_QD = "";
        public static string NH_BC = "";
        public static string M_MAU_TT_QD = "";
        public static string M_VERSION_HTKK = "";
        public static string M_ma_nt0 = "VND";
        public static string TemplateFields = "";
        public static DateTime _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4, M_ngay_ct0;

        public override void Run()
        {
            Namespace = "Gltcc200";
            Show(Menu_Id);
        }

        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                return;
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0") + "";
            M_VERSION_HTKK = SysObj.GetOption("M_VER_HTKK_NEW") + "";
            M_MAU_TT_QD = SysObj.GetOption("M_MAU_TT_QD") + "";
            K_XML = SysObj.GetOption("K_XML") + "";
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            string M_TEN_GD = SysObj.GetOption("M_TEN_GD") + "";
            string M_TEN_KTT = SysObj.GetOption("M_TEN_KTT") + "";

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ma_nt0");
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");

            // Row 0 is the filter's DataContext (its OK writes chon_mau).
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ngay_ct1", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct2", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct3", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct4", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct5", typeof(DateTime));
            dtFilter.Columns.Add("luy_ke", typeof(bool));
            dtFilter.Columns.Add("mau_bc", typeof(int));
            dtFilter.Columns.Add("chon_mau", typeof(string));
            dtFilter.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, M_ngay_ct0, false, 0, "GLTCC200");

            // Part 3 of the browse string is the template editor's layout.
            TemplateFields = drCommandInfo[M_LAN == "V" ? "Vbrowse1" : "Ebrowse1"].ToString().Split('|')[3];

            loc = new GltccLoc();
            loc.DisplayLanguage = M_LAN;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            loc.Xuly = this;
            loc.txtNgay_ct1.Value = loc.M_NGAY_CT1;
            loc.txtNgay_ct2.Value = loc.M_NGAY_CT2;
            if (loc.txtNgay_ct1.Value is DateTime)
                loc.txtNgay_ct3.Value = ((DateTime)loc.txtNgay_ct1.Value).AddMonths(-12);
            if (loc.txtNgay_ct2.Value is DateTime)
                loc.txtNgay_ct4.Value = ((DateTime)loc.txtNgay_ct2.Value).AddMonths(-12);
            loc.txtNgay_ct5.Value = M_ngay_ct0;
            List<ComboBoxDataItem> mau = new List<ComboBoxDataItem>();
            mau.Add(new ComboBoxDataItem(0, M_LAN == "V" ? "Mẫu " + M_ma_nt0 : "Form " + M_ma_nt0));
            mau.Add(new ComboBoxDataItem(1, M_LAN == "V" ? "Mẫu ngoại tệ" : "Form Fc"));
            loc.cbmau_bc.ItemsSource = mau;
            loc.cbmau_bc.DisplayMemberPath = "DisplayText";
            loc.cbmau_bc.ValuePath = "Value";
            loc.cbmau_bc.Value = 0;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Bar" : "Bar2"].ToString());
            SysFunc.LoadIcon(loc);

            if (!loc.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }

            GenSql();
            dsGltcc = SysObj.ExcuteReader(cmdQuery);
            if (dsGltcc == null || dsGltcc.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }
            dtGltcc = dsGltcc.Tables[0];
            dtInfo.Rows.Add(_ngay_ct1, _ngay_ct2, M_ma_nt0, M_TEN_GD, M_TEN_KTT);

            oBrowse = new FormBrowse(SysObj, dtGltcc.DefaultView, BrowseTemplate());
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            object tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tbReport != null)
            {
                System.Windows.Controls.ToolBar tb = tbReport as System.Windows.Controls.ToolBar;
                ToolBarButton btnExportXml = new ToolBarButton();
                btnExportXml.BorderBrush = System.Windows.Media.Brushes.Transparent;
                btnExportXml.Name = "btnF4";
                btnExportXml.Text = "Xuất XML";
                btnExportXml.ToolTip = "F4";
                btnExportXml.ImagePath = "Images\\AddNew.png";
                btnExportXml.Click += new RoutedEventHandler(exportXml_Click);
                tb.Items.Insert(Math.Min(5, tb.Items.Count), btnExportXml);
            }
            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Bar" : "Bar2"].ToString().Trim());
            AddInCkFilter();
            oBrowse.frmBrw.LanguageID = "Gltcc200Browse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Browse 1 for the VND form, browse 2 for the Fc form; within it the part the template's
        /// nh_bc names (GND part 1, NOIBO part 4, else part 0), as the family's StartUp does.
        /// </summary>
        private string BrowseTemplate()
        {
            bool vnd = Convert.ToInt32(loc.cbmau_bc.Value) == 0;
            string[] parts = drCommandInfo[(M_LAN == "V" ? "Vbrowse" : "Ebrowse") + (vnd ? "1" : "2")].ToString().Split('|');
            string nh_bc = ((DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim();
            if (nh_bc.StartsWith("GND"))
                return parts[1];
            if (nh_bc.StartsWith("NOIBO"))
                return parts[4];
            return parts[0];
        }

        private void AddInCkFilter()
        {
            RecordFilter recordFilter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            recordFilter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));
        }

        /// <summary>
        /// Reads the filter window into the dates, unit and template, and builds the call of the
        /// command's store_proc with them as parameters (empty comparison dates go as NULL).
        /// </summary>
        public void GenSql()
        {
            loc.M_NGAY_CT1 = loc.txtNgay_ct1.Value;
            loc.M_NGAY_CT2 = loc.txtNgay_ct2.Value;
            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());
            DataRow filter = dtFilter.Rows[0];
            filter["ngay_ct1"] = _ngay_ct1;
            filter["ngay_ct2"] = _ngay_ct2;
            filter["ngay_ct3"] = loc.txtNgay_ct3.Value ?? DBNull.Value;
            filter["ngay_ct4"] = loc.txtNgay_ct4.Value ?? DBNull.Value;
            filter["ngay_ct5"] = loc.txtNgay_ct5.Value ?? DBNull.Value;
            filter["mau_bc"] = Convert.ToInt32(loc.cbmau_bc.Value);
            _ngay_ct3 = filter["ngay_ct3"] is DateTime ? (DateTime)filter["ngay_ct3"] : _ngay_ct1.AddMonths(-12);
            _ngay_ct4 = filter["ngay_ct4"] is DateTime ? (DateTime)filter["ngay_ct4"] : _ngay_ct2.AddMonths(-12);
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString().Trim());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
            cmdQuery.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = filter["ngay_ct3"];
            cmdQuery.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = filter["ngay_ct4"];
            cmdQuery.Parameters.Add("@Ngay_ct5", SqlDbType.SmallDateTime).Value = filter["ngay_ct5"];
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            cmdQuery.Parameters.Add("@Luyke", SqlDbType.Bit).Value = filter["luy_ke"];
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = filter["chon_mau"].ToString().Trim();
            string advance = loc.AdvanceFilter;
            if (advance != null && advance.Length > 0 && advance.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advance;
        }

        /// <summary>Reruns the last query and rebuilds the layout for the current form and template.</summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (dsGltcc == null || ds == null || ds.Tables.Count == 0)
                return;
            dsGltcc = ds;
            dtGltcc = dsGltcc.Tables[0];
            string template = BrowseTemplate();
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout layout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, template, dtGltcc);
            oBrowse.DataGrid.FieldLayouts.Add(layout);
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, template);
            oBrowse.frmBrw.oBrowse.DataSource = dtGltcc.DefaultView;
            AddInCkFilter();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }

        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(() => { loc.txtNgay_ct1.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            GltccF4 frm = new GltccF4();
            frm.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Bar" : "Bar2"].ToString().Trim());
            frm.ShowDialog();
        }

        /// <summary>Prints the shown lines (in_ck = 1) after the info row, as tblInfo and "Table".</summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager reportManager = new SmReport.ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), 0, NH_BC);
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltcc, "Table");
            DataRow[] rows = dtGltcc.Select("in_ck = 1");
            DataTable lines = rows.Length > 0 ? rows.CopyToDataTable() : dtGltcc.Clone();
            lines.TableName = "Table";
            ds.Tables.Add(lines);
            reportManager.Preview(ds);
        }
    }
}
