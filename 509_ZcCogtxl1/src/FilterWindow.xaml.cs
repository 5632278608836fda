using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using SmDefine;

namespace ZcCogtxl1
{
    /// <summary>
    /// The report's filter window (StartUp.cs:161), after the GL family's Gltc4Loc. OK checks the
    /// dates, writes the chosen template into the filter row's chon_mau and marks it the default;
    /// opened again from the browse (isFirstLoad false) it also re-runs the report through XuLy.
    /// </summary>
    public partial class FilterWindow : SmReport.FormFilter
    {
        private NorvaVia.Manager manager;
        private bool bResult = false;

        /// <summary>True until the report has been shown once; Ctrl+L sets it false.</summary>
        public bool isFirstLoad = true;

        /// <summary>The StartUp that runs the report again when the filter is changed from the browse.</summary>
        public StartUp XuLy { get; set; }

        public FilterWindow()
        {
            InitializeComponent();
            LoadReportTemplate();
            manager = new NorvaVia.Manager(StartupBase.SysObj, "ZcCogtxl1", StartUp.TemplateFields, "stt;ma_so");
            // After the layout pass, so the lookups find their rows.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMaDVCS.SearchInit();
                txtMa_vv_PreviewLostFocus(null, null);
            }), DispatcherPriority.Background);
        }

        /// <summary>The advanced filter of the search panel, generated on each read.</summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private void FilterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.filterID = "ZcCogtxl1";
            GridSearch.tableList = "ct00";
            txtNgay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if ((txtNgay_ct1.Value == null) || (txtNgay_ct1.Value is DBNull) || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2285, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if ((txtNgay_ct2.Value == null) || (txtNgay_ct2.Value is DBNull) || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2290, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(2300, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            DataRowView drView = cboChon_mau.SelectedItem as DataRowView;
            if (drView == null)
            {
                cboChon_mau.Focus();
                return;
            }
            DataTable filter = (DataTable)this.DataContext;
            filter.Rows[0]["ngay_ct1"] = txtNgay_ct1.Value;
            filter.Rows[0]["ngay_ct2"] = txtNgay_ct2.Value;
            filter.Rows[0]["ma_vv"] = txtMa_vv.Text.Trim();
            filter.Rows[0]["chon_mau"] = drView.Row["file_maubc"];

            // The chosen template becomes the only default of this report.
            SqlCommand cmd = new SqlCommand("UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
            cmd.Parameters.AddWithValue("@file_maubc", drView["file_maubc"]);
            cmd.Parameters.AddWithValue("@ma_maubc", drView["ma_maubc"]);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            bResult = true;
            if (!isFirstLoad && XuLy != null)
            {
                // Opened again from the browse: the report is queried anew with these values.
                XuLy.GenSql();
                XuLy.oBrowse_CTRL_R(null, null);
            }
            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            bResult = false;
            Hide();
        }

        /// <summary>True only when OK passed its checks.</summary>
        public new bool ShowDialog()
        {
            bResult = false;
            base.ShowDialog();
            return bResult;
        }

        private void txtMa_vv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtMa_vv.SearchInit();
            lblTen_vv.Text = txtMa_vv.RowResult == null ? ""
                : txtMa_vv.RowResult[StartupBase.M_LAN == "V" ? "ten_vv" : "ten_vv2"].ToString();
        }

        private void LoadReportTemplate()
        {
            SqlCommand cmd = new SqlCommand("SELECT file_maubc, ten_maubc, ten_maubc2, ma_maubc, [default] FROM dmmaubc WHERE ma_maubc = @ma_maubc ORDER BY stt");
            cmd.Parameters.AddWithValue("@ma_maubc", "ZcCogtxl1");
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            if (ds.Tables.Count == 0) return;
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
            // The first template, or the last one flagged default.
            cboChon_mau.SelectedIndex = 0;
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
        }

        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            manager.CommandInsert += manager_CommandInsert;
            manager.CommandModify += manager_CommandModify;
            manager.CommandExit += manager_CommandExit;
            manager.Show();
            manager.CommandInsert -= manager_CommandInsert;
            manager.CommandModify -= manager_CommandModify;
            manager.CommandExit -= manager_CommandExit;
            LoadReportTemplate();
        }

        private void manager_CommandExit(object sender, EventArgs e)
        {
            CheckTemplate(ReportDataTemplate);
        }

        /// <summary>Every line's formula must name existing codes; the first bad line is reported.</summary>
        private bool CheckTemplate(DataTable data)
        {
            DataTable codes = data.Copy();
            foreach (DataRow dr in data.Rows)
            {
                if (!CheckNorm(codes, dr["cach_tinh"].ToString(), false))
                {
                    ExMessageBox.Show(2330, StartupBase.SysObj, string.Format("Khai báo sai chỉ tiêu: [{0}]!", dr["ma_so"].ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>The template's lines (code and formula) from the template editor.</summary>
        public DataTable ReportDataTemplate
        {
            get
            {
                DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;
                dv.RowFilter = "ma_so NOT IS NULL";
                return dv.ToTable(true, new string[] { "ma_so", "cach_tinh" }).Copy();
            }
        }

        /// <summary>
        /// A formula is a plus/minus expression of line codes ("A+B-C"); each must be a ma_so of the
        /// data. An empty formula passes; where ma_so cannot be made the key the check is skipped.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0) return true;
            try
            {
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);
                return true;
            }
            foreach (string code in norm.Split("+-".ToCharArray()))
            {
                if (!data.Rows.Contains(code))
                {
                    if (notify)
                        ExMessageBox.Show(2335, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        private void manager_CommandInsert(DataRowView drv)
        {
            EditMau(drv, ActionTask.Add);
        }

        private void manager_CommandModify(DataRowView drv)
        {
            EditMau(drv, ActionTask.Edit);
        }

        /// <summary>
        /// Opens a template line in ReportLineDialog on a one-row copy; OK writes it back, Cancel
        /// drops a new line or restores an edited one.
        /// </summary>
        private void EditMau(DataRowView drv, ActionTask mode)
        {
            object[] backup = drv.Row.ItemArray;
            DataRecord template = manager.ActiveRecordFrmListTemplate as DataRecord;
            string title = template.Cells[StartupBase.M_LAN == "V" ? 0 : 1].Value.ToString().Trim()
                + " - " + (template.DataItem as DataRowView)["file_maubc"].ToString().Trim();
            if (mode == ActionTask.Edit)
                title += StartupBase.M_LAN == "V" ? " - Sửa" : " - Edit";
            else
            {
                title += StartupBase.M_LAN == "V" ? " - Thêm" : " - New";
                // A new line starts as a copy of the active line but keeps its own id.
                if (manager.FormDetail.ActiveRecord != null && manager.FormDetail.ActiveRecord.DataItem != null)
                {
                    object id = drv.Row["id"];
                    drv.Row.ItemArray = (manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;
                    drv.Row["id"] = id;
                }
            }
            DataTable source = drv.Row.Table.Clone();
            source.Rows.Add(drv.Row.ItemArray);

            ReportLineDialog frm = new ReportLineDialog();
            frm.DisplayLanguage = this.DisplayLanguage;
            frm.DataContext = source;
            frm.BindingSysObj = this.BindingSysObj;
            frm.Title = SysFunc.Cat_Dau(title);
            frm.Mode = mode;
            frm.ReportDataTemplate = ReportDataTemplate;
            frm.CodeIsExisted = new ReportLineDialog.ValidateCode(CheckCode);
            SysFunc.LoadIcon(frm);

            if (!frm.ShowDialog())
            {
                if (mode == ActionTask.Add)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else
                    drv.Row.ItemArray = backup;
            }
            else
                drv.Row.ItemArray = source.Rows[0].ItemArray;
        }

        /// <summary>True (and a message) when another line of the template already has the code.</summary>
        private bool CheckCode(string ma_so)
        {
            if (ma_so.Trim() == "") return false;
            DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;
            bool exists = dv.Table.Rows.Cast<DataRow>().Any(r => r.RowState != DataRowState.Deleted
                && r.RowState != DataRowState.Detached && r["ma_so"].ToString().Trim() == ma_so.Trim());
            if (exists)
                ExMessageBox.Show(StartupBase.SysObj, string.Format("Mã chỉ tiêu [{0}] đã có!", ma_so.Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return exists;
        }
    }
}
