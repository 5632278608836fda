using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace TNCNTK1_TT156
{
    /// <summary>
    /// Module entry, after 434_TNCNTK1TT92's / 102_TNCNTK1TT922's: the filter Glthuetk1nALoc (month
    /// or quarter, year, supplement number, department, unit, report form), the declaration lines
    /// from the command's store_proc in a browse, gia_tri edits written back to the command's
    /// template table, Ctrl+R reload, Ctrl+L filter again and print (F7).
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

        public static string Ma_nt0 = "VND";
        public static int nLanbosung = 0;
        /// <summary>True when the filter has a month (monthly declaration), false for a quarter.</summary>
        public static bool isBaoCaoThang = false;
        public static int Nam1, Ky1, Ky2, qui;
        public static string sParam = "";
        public static DateTime M_ngay_ct1, M_ngay_ct2;
        private string ten_gd;
        private string ten_ktt;
        private string M_MST;

        public static string TemplateFields { get; set; }

        public override void Run()
        {
            Namespace = "TNCNTK1_TT156";
            Show(Menu_Id);
        }

        void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            TemplateFields = M_LAN == "V" ? drCommandInfo["Vbrowse1"].ToString() : drCommandInfo["Ebrowse1"].ToString();
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            M_MST = SysObj.GetOption("M_MA_THUE").ToString();

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add("ngay_ct", typeof(DateTime));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("bosunglan");
            dtInfo.Columns.Add("M_MST");
            dtInfo.Columns.Add("ky1", typeof(int));
            dtInfo.Columns.Add("ky2", typeof(int));
            dtInfo.Columns.Add("qui", typeof(int));
            dtInfo.Columns.Add("nam", typeof(int));
            dtInfo.Columns.Add("ngay1", typeof(DateTime));
            dtInfo.Columns.Add("ngay2", typeof(DateTime));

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

            loc = new Glthuetk1nALoc();
            loc.DisplayLanguage = M_LAN;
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
            loc.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString());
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
            TakeTables(dsTNCNTK1);

            oBrowse = new FormBrowse(SysObj, dtTNCNTK1.DefaultView, TemplateFields);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            oBrowse.DataGrid.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(DataGrid_EditModeEnded);

            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "tncntk1Browse";
            oBrowse.ShowDialog();
        }

        /// <summary>Lines first, then the two detail tables the report prints (empty when the procedure gives none).</summary>
        private static void TakeTables(DataSet ds)
        {
            dtTNCNTK1 = ds.Tables[0];
            dtSub1 = ds.Tables.Count > 1 ? ds.Tables[1] : new DataTable();
            dtSub2 = ds.Tables.Count > 2 ? ds.Tables[2] : new DataTable();
        }

        /// <summary>Ctrl+L shows the kept filter again; its OK (isFirstLoad false) calls GenSql and oBrowse_CTRL_R.</summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true; loc.Visibility = Visibility.Hidden;
            };
            loc.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A month gives that month (qui = 0), a quarter its three months; the dates go to the
        /// command's store_proc as yyyyMMdd, with unit, report form, template table and department.
        /// </summary>
        public void GenSql()
        {
            Nam1 = Convert.ToInt32(loc.txtYear1.Value);
            if (isBaoCaoThang)
            {
                qui = 0;
                Ky1 = Ky2 = Convert.ToInt32(loc.txtThang.Value);
            }
            else
            {
                qui = Convert.ToInt32(loc.txtPeriod.Value);
                Ky1 = (qui - 1) * 3 + 1;
                Ky2 = qui * 3;
            }
            M_ngay_ct1 = new DateTime(Nam1, Ky1, 1);
            M_ngay_ct2 = new DateTime(Nam1, Ky2, DateTime.DaysInMonth(Nam1, Ky2));
            SysObj.SetSysvar("M_THANG1", Ky1);
            SysObj.SetSysvar("M_THANG2", Ky2);

            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(new DateTime(Nam1, Ky2, 1), ten_gd, ten_ktt, nLanbosung, M_MST, Ky1, Ky2, qui, Nam1, M_ngay_ct1, M_ngay_ct2);

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", M_ngay_ct1);
            cmdQuery.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", M_ngay_ct2);
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
            cmdQuery.Parameters.Add("@Mau_VND_NT", SqlDbType.VarChar).Value = Convert.ToString(loc.cboMauBc.Value);
            cmdQuery.Parameters.Add("@TableMau", SqlDbType.VarChar).Value = sParam;
            cmdQuery.Parameters.Add("@ma_bpns", SqlDbType.VarChar).Value = loc.txtBpns.Text.Trim();
            string advance = loc.AdvanceFilter;
            if (advance != null && advance.Length > 0 && advance.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advance;
        }

        /// <summary>Reruns the query and keeps the active row index.</summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int active_index = oBrowse.DataGrid.ActiveRecord != null ? oBrowse.DataGrid.ActiveRecord.Index : 0;
            DataSet results = SysObj.ExcuteReader(cmdQuery);
            if (results == null || results.Tables.Count == 0)
                return;
            dsTNCNTK1 = results;
            TakeTables(dsTNCNTK1);
            oBrowse.DataGrid.DataSource = dtTNCNTK1.DefaultView;
            if (active_index < oBrowse.DataGrid.Records.Count)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[active_index];
            oBrowse.SetActiveRecord();
        }

        /// <summary>A changed gia_tri goes to the template table (the command's parameter) and to the detail tables.</summary>
        void DataGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (!e.Cell.IsDataChanged || !e.Cell.Field.Name.Equals("gia_tri"))
                return;
            DataRowView drv = e.Cell.Record.DataItem as DataRowView;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "Update [" + sParam.Replace("]", "]]") + "] SET gia_tri = @gia_tri WHERE ma_so LIKE @ma_so";
            cmd.Parameters.Add("@gia_tri", SqlDbType.Decimal).Value = e.Cell.Value;
            cmd.Parameters.Add("@ma_so", SqlDbType.VarChar).Value = drv["ma_so"].ToString().Trim();
            SysObj.ExcuteNonQuery(cmd);
            foreach (DataTable sub in new DataTable[] { dtSub1, dtSub2 })
            {
                if (!sub.Columns.Contains("ma_so") || !sub.Columns.Contains("gia_tri"))
                    continue;
                foreach (DataRow eachRow in sub.Select("ma_so LIKE '" + drv["ma_so"].ToString().Trim().Replace("'", "''") + "'"))
                    eachRow["gia_tri"] = e.Cell.Value;
            }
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
                    if (drv["kind"].ToString().Equals("2"))
                    {
                        Cell cell = rec.Cells["gia_tri"];
                        CellValuePresenter presenter = cell == null ? null : CellValuePresenter.FromCell(cell);
                        XamNumericEditor numericeditor = presenter == null ? null : presenter.Editor as XamNumericEditor;
                        if (numericeditor != null)
                            numericeditor.IsReadOnly = false;
                    }
                }
            };
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        /// <summary>Prints the command's rep_file with the info row, the lines and the two detail tables.</summary>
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
    }
}
