using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace TNCNTK1_TT92_2
{
    /// <summary>
    /// Module entry, after 434_TNCNTK1TT92's: the filter Glthuetk1nALoc (month or quarter, year,
    /// unit, department, report form, supplement number), the declaration lines from the command's
    /// store_proc in a browse, gia_tri edits written back, print (F7) and XML export (F4).
    /// </summary>
    public class StartUp : StartupBase
    {
        private static DataSet dsTNCNTK1;
        private static DataRow drCommandInfo;
        private FormBrowse oBrowse;
        private static DataTable dtInfo;
        public static DataTable dtTNCNTK1;
        public static DataTable dtSub1;
        public static DataTable dtSub2;
        private static SqlCommand cmdQuery;
        private Glthuetk1nALoc loc;
        public static string Ip_gia;
        public static string Ip_gia_nt;
        public static string Ip_tien;
        public static string Ip_tien_nt;
        public static string Ip_sl;

        private static DataTable dtFilter = new DataTable("Filter");
        public static string Ma_nt0 = "VND";
        public static string M_VERSION_HTKK = "";
        public static int nLanbosung = 0;
        /// <summary>True when the filter has a month (monthly declaration), false for a quarter.</summary>
        public static bool isBaoCaoThang = false;
        private static string M_MST = "";
        private static string M_DIA_CHI = "";
        private static string M_DIA_CHI2 = "";
        private static string M_TINH_THANH = "";
        private static string M_QUAN_HUYEN = "";
        private static string M_PHONE = "";
        private static string M_FAX = "";
        private static string M_EMAIL = "";
        public static string K_XML = "";

        public static int Nam1, Ky1, Ky2, qui;
        public static string sParam = "";
        public static DateTime M_ngay_ct0;
        public static DateTime M_ngay_ct1, M_ngay_ct2;
        private string ten_gd;
        private string ten_ktt;

        public static string TemplateFields { get; set; }

        public override void Run()
        {
            Namespace = "TNCNTK1_TT92_2";
            Show(Menu_Id);
        }

        void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            TemplateFields = M_LAN == "V" ? drCommandInfo["Vbrowse1"].ToString() : drCommandInfo["Ebrowse1"].ToString();

            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            M_MST = SysObj.GetOption("M_MA_THUE").ToString();
            try
            {
                DataTable dtCustomer = SysObj.GetRegInfo();
                M_DIA_CHI = dtCustomer.Rows[5]["content"].ToString();
                M_DIA_CHI2 = dtCustomer.Rows[6]["content"].ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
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

            dtInfo = new DataTable("tblInfo");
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
            dtInfo.Columns.Add("ky1", typeof(int));
            dtInfo.Columns.Add("ky2", typeof(int));
            dtInfo.Columns.Add("qui", typeof(int));
            dtInfo.Columns.Add("nam", typeof(int));
            dtInfo.Columns.Add("ngay1", typeof(DateTime));
            dtInfo.Columns.Add("ngay2", typeof(DateTime));

            // Row 0 is the filter's DataContext; Glthuetk1nALoc.txtYear1_LostFocus reads ky1 and ky2 as int.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("ma_bp", typeof(string));
            dtFilter.Columns.Add("mau_bc", typeof(int));

            int iKy1 = DateTime.Now.Month;
            try
            {
                object v1 = SysObj.GetSysVar("M_THANG1");
                if (v1 != null && v1.ToString() != "") iKy1 = Convert.ToInt16(v1);
            }
            catch (Exception ex_f)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex_f);
            }
            dtFilter.Rows.Add(iKy1, DateTime.Now.Year, iKy1, "", 1);

            loc = new Glthuetk1nALoc();
            loc.DisplayLanguage = M_LAN;
            loc.DataContext = dtFilter;
            loc.BindingSysObj = SysObj;
            loc.XuLy = this;
            loc.txtThang.Value = iKy1;
            loc.txtPeriod.Value = 0;
            loc.txtYear1.Value = DateTime.Now.Year;
            loc.txtLanBosung.Value = 0;
            List<ComboBoxDataItem> mau = new List<ComboBoxDataItem>();
            mau.Add(new ComboBoxDataItem("1", M_LAN == "V" ? "Mẫu " + Ma_nt0 : "Form " + Ma_nt0));
            mau.Add(new ComboBoxDataItem("2", M_LAN == "V" ? "Mẫu ngoại tệ" : "Form Fc"));
            loc.cboMauBc.ItemsSource = mau;
            loc.cboMauBc.DisplayMemberPath = "DisplayText";
            loc.cboMauBc.ValuePath = "Value";
            loc.cboMauBc.Value = "1";
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            SysFunc.LoadIcon(loc);
            if (loc.ShowDialog() == false)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }

            sParam = drCommandInfo["parameter"].ToString();
            GenSql();
            dsTNCNTK1 = SysObj.ExcuteReader(cmdQuery);
            if (dsTNCNTK1 == null || dsTNCNTK1.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }
            dtTNCNTK1 = dsTNCNTK1.Tables[0];
            dtSub1 = dsTNCNTK1.Tables[1];
            dtSub2 = dsTNCNTK1.Tables[2];
            dsTNCNTK1.Tables.Add(dtFilter);

            oBrowse = new FormBrowse(SysObj, dtTNCNTK1.DefaultView, TemplateFields);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            if (dtSub1.Rows.Count > 0 || dtSub2.Rows.Count > 0)
                oBrowse.DataGrid.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(DataGrid_EditModeEnded);

            object objReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (objReport != null)
            {
                ToolBar tbView = objReport as ToolBar;
                ToolBarButton exportXml = new ToolBarButton();
                exportXml.BorderBrush = System.Windows.Media.Brushes.Transparent;
                exportXml.Name = "btnF4";
                exportXml.Text = "Xuất XML";
                exportXml.ToolTip = "F4";
                exportXml.ImagePath = "Images\\AddNew.png";
                exportXml.Click += new RoutedEventHandler(exportXml_Click);
                tbView.Items.Insert(2, exportXml);
                (tbView.Items[3] as ToolBarButton).Visibility = Visibility.Collapsed;
            }

            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "tncntk1Browse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Ctrl+L shows the kept filter again; its OK (isFirstLoad false) calls GenSql and oBrowse_CTRL_R.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(new Action(() => { loc.txtThang.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
            loc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true; loc.Visibility = Visibility.Hidden;
            };
        }

        void DataGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (e.Cell.IsDataChanged && e.Cell.Field.Name.Equals("gia_tri"))
            {
                DataRowView drv = e.Cell.Record.DataItem as DataRowView;
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Update [" + sParam.Replace("]", "]]") + "] SET gia_tri = @gia_tri WHERE ma_so LIKE @ma_so";
                cmd.Parameters.Add("@gia_tri", SqlDbType.Decimal).Value = e.Cell.Value;
                cmd.Parameters.Add("@ma_so", SqlDbType.VarChar).Value = drv["ma_so"].ToString().Trim();
                SysObj.ExcuteNonQuery(cmd);

                foreach (DataTable sub in new DataTable[] { dtSub1, dtSub2 })
                {
                    foreach (DataRow eachRow in sub.Select("ma_so LIKE '" + drv["ma_so"].ToString().Trim().Replace("'", "''") + "'"))
                        eachRow["gia_tri"] = e.Cell.Value;
                }
            }
        }

        /// <summary>
        /// Reads the filter: a month gives that month (qui = 0), a quarter its three months; the dates
        /// go to the command's store_proc as yyyyMMdd, with unit, report form, template table and department.
        /// </summary>
        public void GenSql()
        {
            Nam1 = Convert.ToInt32(loc.txtYear1.Value);
            int thang = Convert.ToInt32(loc.txtThang.Value);
            if (isBaoCaoThang)
            {
                qui = 0;
                Ky1 = Ky2 = thang;
            }
            else
            {
                qui = Convert.ToInt32(loc.txtPeriod.Value);
                Ky1 = (qui - 1) * 3 + 1;
                Ky2 = qui * 3;
            }
            string bp = loc.txtBpns.Text.Trim();
            dtFilter.Rows[0]["ky1"] = Ky1;
            dtFilter.Rows[0]["ky2"] = Ky2;
            dtFilter.Rows[0]["nam1"] = Nam1;
            dtFilter.Rows[0]["ma_bp"] = bp;
            M_ngay_ct1 = new DateTime(Nam1, Ky1, 1);
            M_ngay_ct2 = new DateTime(Nam1, Ky2, DateTime.DaysInMonth(Nam1, Ky2));

            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(new DateTime(Nam1, Ky2, 1), ten_gd, ten_ktt, nLanbosung, M_MST, M_DIA_CHI, M_DIA_CHI2, M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL, Ky1, Ky2, qui, Nam1, M_ngay_ct1, M_ngay_ct2);

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", M_ngay_ct1);
            cmdQuery.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", M_ngay_ct2);
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
            cmdQuery.Parameters.Add("@Mau_VND_NT", SqlDbType.VarChar).Value = Convert.ToString(loc.cboMauBc.Value);
            cmdQuery.Parameters.Add("@TableMau", SqlDbType.VarChar).Value = sParam;
            cmdQuery.Parameters.Add("@ma_bpns", SqlDbType.VarChar).Value = bp;
            string advance = loc.AdvanceFilter;
            if (advance != null && advance.Length > 0 && advance.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advance;
        }

        /// <summary>Reruns the query and keeps the active row index.</summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int active_index = 0;
            if (oBrowse.DataGrid.ActiveRecord != null)
                active_index = oBrowse.DataGrid.ActiveRecord.Index;
            DataSet results = SysObj.ExcuteReader(cmdQuery);
            if (dsTNCNTK1 == null || results == null || results.Tables.Count == 0)
                return;
            dsTNCNTK1 = results;
            dtTNCNTK1 = dsTNCNTK1.Tables[0];
            if (dsTNCNTK1.Tables.Count > 2)
            {
                dtSub1 = dsTNCNTK1.Tables[1];
                dtSub2 = dsTNCNTK1.Tables[2];
            }
            oBrowse.DataGrid.DataSource = dtTNCNTK1.DefaultView;
            if (active_index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[active_index];
            oBrowse.SetActiveRecord();
        }

        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk1nAF4 f4 = new Glthuetk1nAF4();
            if (M_LAN == "V")
                f4.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                f4.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            f4.ShowDialog();
        }

        /// <summary>Bold rows where bold = 1; gia_tri editable on rows of kind 2.</summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = sender as BasicGridView;
            grid.RecordsInViewChanged += delegate(object s, RecordsInViewChangedEventArgs args)
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord rec = grid.Records[i] as DataRecord;
                    if (rec == null || rec.RecordType != RecordType.DataRecord)
                        continue;
                    DataRowView drv = rec.DataItem as DataRowView;
                    RecordPresenter rp = RecordPresenter.FromRecord(rec);
                    if (rp != null)
                        rp.FontWeight = drv["bold"].ToString().Equals("1") ? FontWeights.Bold : FontWeights.Normal;
                    bool editable = drv["kind"].ToString().Equals("2");
                    {
                        Cell cell = rec.Cells["gia_tri"];
                        CellValuePresenter presenter = cell == null ? null : CellValuePresenter.FromCell(cell);
                        XamNumericEditor numericeditor = presenter == null ? null : presenter.Editor as XamNumericEditor;
                        if (numericeditor != null)
                            numericeditor.IsReadOnly = !editable;
                    }
                }
            };
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rm = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            ds.Tables.Add(dtTNCNTK1.DefaultView.ToTable());
            ds.Tables.Add(dtSub1.DefaultView.ToTable());
            ds.Tables.Add(dtSub2.DefaultView.ToTable());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "TableTNCNTK1");
            rm.Preview(ds);
        }

        /// <summary>
        /// Checks the "name:..." entries of fieldList against the table's columns; a missing one is
        /// written to debug output.
        /// </summary>
        public static void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return;
            if (fieldList == null || fieldList.Length == 0)
                return;
            foreach (string item in fieldList.Split(';'))
            {
                string name = item.Split(':')[0];
                if (!data.Columns.Contains(name))
                    Debug.WriteLine(string.Format("Column {0} is invalid.", name));
            }
        }

        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            bool bContainField = false;
            foreach (Field column in oBrowse.DataGrid.FieldLayouts[0].Fields)
                if (column.Name.Equals("tag")) bContainField = true;
            if (!bContainField)
                return;
            Field fsl = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            fsl.Settings.EditAsType = typeof(Boolean);
            fsl.Settings.EditorType = typeof(XamCheckEditor);
            fsl.Settings.AllowEdit = true;
        }
    }
}
