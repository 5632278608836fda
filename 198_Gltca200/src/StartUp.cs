using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using ToolBarButton = JalroTra.ToolBarButton;

namespace Gltca200
{
    /// <summary>
    /// Module entry of the cash-flow statement (direct method), after 291_Gltcd200's and
    /// 562_Gltca133's: the filter GltcaLoc (dates, prior-period dates, print date, unit, VND/Fc
    /// form, template), the lines from the command's store_proc in a browse filtered to in_ck = 1,
    /// print (F7), HTKK XML export (F4), Ctrl+R reload and Ctrl+L filter again.
    /// </summary>
    public class StartUp : StartupBase
    {
        private GltcaLoc loc = null;
        private static DataTable dtFilter;
        private static DataSet dsGltca;
        private static DataRow drCommandInfo;
        private static SqlCommand cmdQuery;
        private static string[] sFieldArrays;
        private static string sMau_report = "";
        private static string _ma_dvcs = "";
        private FormBrowse oBrowse;

        public static string M_MA_NT0 = "VND";
        public static string TemplateFields = "";
        public static string K_XML = "";
        public static string M_TT_QD = "";
        public static string M_VERSION_HTKK = "";
        public static string NH_BC = "";
        public static string M_MAU_TT_QD = "";
        /// <summary>The kind last entered in the template line window GltcaF.</summary>
        public static int Kind = 0;

        public static DataTable dtInfo;
        public static DataTable dtGltca;
        public static DateTime _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4;

        public override void Run()
        {
            Namespace = this.GetType().Namespace;
            Show(Menu_Id);
        }

        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(id);
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                return;

            M_MAU_TT_QD = SysObj.GetOption("M_MAU_TT_QD") + "";
            M_VERSION_HTKK = SysObj.GetOption("M_VER_HTKK_NEW") + "";
            K_XML = SysObj.GetOption("K_XML") + "";
            M_MA_NT0 = SysObj.GetOption("M_MA_NT0") + "";
            string p_ten_gd = SysObj.GetOption("M_TEN_GD") + "";
            string p_ten_ktt = SysObj.GetOption("M_TEN_KTT") + "";

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");

            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ngay_ct1", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct2", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct3", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct4", typeof(DateTime));
            dtFilter.Columns.Add("ngay_ct5", typeof(DateTime));
            dtFilter.Columns.Add("luy_ke", typeof(bool));
            dtFilter.Columns.Add("mau_bc", typeof(int));
            dtFilter.Columns.Add("chon_mau", typeof(string));
            dtFilter.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, SysObj.GetSysVar("M_NGAY_KY1"), false, 0, Namespace);

            // Browse strings are '|'-separated: 0 the lines, 2 the GND/TT244 lines, 3 the template
            // editor, 4 the NOIBO lines.
            sFieldArrays = (M_LAN == "V" ? drCommandInfo["Vbrowse1"] : drCommandInfo["Ebrowse1"]).ToString().Split('|');
            TemplateFields = sFieldArrays[3];

            loc = new GltcaLoc();
            loc.DataContext = dtFilter;
            loc.Xuly = this;
            loc.txtNgay_ct1.Value = loc.M_NGAY_CT1;
            loc.txtNgay_ct2.Value = loc.M_NGAY_CT2;
            if (loc.txtNgay_ct1.Value is DateTime)
                loc.txtNgay_ct3.Value = ((DateTime)loc.txtNgay_ct1.Value).AddMonths(-12);
            if (loc.txtNgay_ct2.Value is DateTime)
                loc.txtNgay_ct4.Value = ((DateTime)loc.txtNgay_ct2.Value).AddMonths(-12);
            loc.txtNgay_ct5.Value = dtFilter.Rows[0]["ngay_ct5"];
            List<ComboBoxDataItem> mau = new List<ComboBoxDataItem>();
            mau.Add(new ComboBoxDataItem(0, M_LAN == "V" ? "Mẫu " + M_MA_NT0 : "Form " + M_MA_NT0));
            mau.Add(new ComboBoxDataItem(1, M_LAN == "V" ? "Mẫu ngoại tệ" : "Form Fc"));
            loc.cbmau_bc.ItemsSource = mau;
            loc.cbmau_bc.DisplayMemberPath = "DisplayText";
            loc.cbmau_bc.ValuePath = "Value";
            loc.cbmau_bc.Value = 0;
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString());
            if (M_LAN != "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());

            if (!loc.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }

            GenSql();
            dsGltca = Sql.ExcuteReader(cmdQuery);
            if (dsGltca == null || dsGltca.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
                return;
            }
            dtGltca = dsGltca.Tables[0];
            dtInfo.Rows.Add(_ngay_ct1, _ngay_ct2, p_ten_gd, p_ten_ktt);

            oBrowse = new FormBrowse(dtGltca.DefaultView, BrowseTemplate());
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);

            object tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tbReport != null)
            {
                System.Windows.Controls.ToolBar tb = tbReport as System.Windows.Controls.ToolBar;
                ToolBarButton exportXml = new ToolBarButton();
                exportXml.BorderBrush = System.Windows.Media.Brushes.Transparent;
                exportXml.Name = "btnF4";
                exportXml.Text = "Xuất XML";
                exportXml.ToolTip = "F4";
                exportXml.ImagePath = @"Images\AddNew.png";
                exportXml.Click += new RoutedEventHandler(exportXml_Click);
                tb.Items.Insert(Math.Min(5, tb.Items.Count), exportXml);
            }

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString().Trim());
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString().Trim());
            AddInCkFilter();
            oBrowse.frmBrw.LanguageID = Namespace + "Browse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// The line layout: browse 1 for the VND form, browse 2 for the Fc form; within it the part the
        /// chosen template's nh_bc names (GND/TT244 part 2, NOIBO part 4, else part 0).
        /// </summary>
        private string BrowseTemplate()
        {
            bool vnd = Convert.ToInt32(loc.cbmau_bc.Value) == 0;
            string column = (M_LAN == "V" ? "Vbrowse" : "Ebrowse") + (vnd ? "1" : "2");
            sFieldArrays = drCommandInfo[column].ToString().Split('|');
            string nh_bc = ((DataRowView)loc.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim();
            if (nh_bc.StartsWith("GND") || nh_bc.StartsWith("TT244"))
                return sFieldArrays[2];
            if (nh_bc.StartsWith("NOIBO"))
                return sFieldArrays[4];
            return sFieldArrays[0];
        }

        private void AddInCkFilter()
        {
            RecordFilter rf = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            rf.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition(Infragistics.Windows.Controls.ComparisonOperator.Equals, 1));
        }

        /// <summary>
        /// Reads the filter window into the dates, the unit and the template, and builds the call of
        /// the command's store_proc with them as parameters. Empty prior-period dates are sent as
        /// NULL and count as twelve months before the current ones.
        /// </summary>
        public void GenSql()
        {
            loc.M_NGAY_CT1 = loc.txtNgay_ct1.Value;
            loc.M_NGAY_CT2 = loc.txtNgay_ct2.Value;
            _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1 + "");
            _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2 + "");
            DataRow filter = dtFilter.Rows[0];
            filter["ngay_ct1"] = _ngay_ct1;
            filter["ngay_ct2"] = _ngay_ct2;
            filter["ngay_ct3"] = loc.txtNgay_ct3.Value ?? DBNull.Value;
            filter["ngay_ct4"] = loc.txtNgay_ct4.Value ?? DBNull.Value;
            filter["ngay_ct5"] = loc.txtNgay_ct5.Value ?? DBNull.Value;
            filter["mau_bc"] = Convert.ToInt32(loc.cbmau_bc.Value);
            _ngay_ct3 = filter["ngay_ct3"] is DateTime ? (DateTime)filter["ngay_ct3"] : _ngay_ct1.AddMonths(-12);
            _ngay_ct4 = filter["ngay_ct4"] is DateTime ? (DateTime)filter["ngay_ct4"] : _ngay_ct2.AddMonths(-12);
            sMau_report = filter["chon_mau"].ToString().Trim();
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
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
            string advance = loc.AdvanceFilter;
            if (advance != null && advance.Length > 0 && advance.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advance;
        }

        /// <summary>Reruns the last query and rebuilds the layout for the current form and template.</summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet ds = Sql.ExcuteReader(cmdQuery);
            if (dsGltca == null || ds == null || ds.Tables.Count == 0)
                return;
            dsGltca = ds;
            dtGltca = dsGltca.Tables[0];
            if (dtInfo.Rows.Count > 0)
            {
                dtInfo.Rows[0]["ngay_ct1"] = _ngay_ct1;
                dtInfo.Rows[0]["ngay_ct2"] = _ngay_ct2;
            }

            string template = BrowseTemplate();
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout layout = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, template, dtGltca);
            oBrowse.DataGrid.FieldLayouts.Add(layout);
            SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, template);
            oBrowse.frmBrw.oBrowse.DataSource = dtGltca.DefaultView;
            AddInCkFilter();
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }

        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke((Action)(() => { loc.txtNgay_ct1.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            GltcaF4 frm = new GltcaF4();
            frm.Title = SysFunc.Cat_Dau((M_LAN == "V" ? drCommandInfo["Bar"] : drCommandInfo["Bar2"]).ToString().Trim());
            frm.ShowDialog();
        }

        /// <summary>Rows whose bold is 1 are shown bold.</summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += delegate(object s, Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs args)
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord dr = grid.Records[i] as DataRecord;
                    if (dr == null || dr.RecordType != RecordType.DataRecord)
                        continue;
                    RecordPresenter rp = RecordPresenter.FromRecord(dr);
                    if (rp != null)
                        rp.FontWeight = (dr.DataItem as DataRowView)["bold"].ToString().Equals("1") ? FontWeights.Bold : FontWeights.Normal;
                }
            };
            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>Prints the shown lines (in_ck = 1) with the info row, as tblInfo and "Table".</summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager R = new ReportManager(drCommandInfo["rep_file"].ToString(), 0, NH_BC);
            DataSet DS = new DataSet();
            DS.Tables.Add(dtInfo.Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltca, "Table");
            DataRow[] rows = dsGltca.Tables[0].Select("in_ck = 1");
            DataTable lines = rows.Length > 0 ? rows.CopyToDataTable() : dsGltca.Tables[0].Clone();
            lines.TableName = "Table";
            DS.Tables.Add(lines);
            R.Preview(DS);
        }
    }
}
