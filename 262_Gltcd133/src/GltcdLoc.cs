using System;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using NorvaVia;
using SmDefine;
using SmReport;

namespace Gltcd133
{
    /// <summary>
    /// Filter window of the cash-flow statement (TT133), in the pattern of the family's GltcdLoc
    /// (291_Gltcd200): the period (FormFilter.M_NGAY_CT1/2), the prior period and the year start
    /// (filter row ngay_ct3..5), cumulative or not (luy_ke), the unit, the currency layout
    /// (cbmau_bc 0/1), the report template (cboChon_mau, dmmaubc Gltcd133) and the search grid.
    /// OK checks the dates, writes the chosen template into the filter row and hides; the StartUp
    /// reads the rest from here. The button beside the template opens the template Manager, whose
    /// lines are edited in GltcdF, as 291_Gltcd200's GltcdLoc does.
    /// </summary>
    public partial class GltcdLoc : FormFilter
    {
        bool bResult = false;
        Manager manager;

        public GltcdLoc()
        {
            InitializeComponent();
            LoadReportTemplate();
            manager = new Manager(StartupBase.SysObj, "Gltcd133", StartUp.TemplateFields, "stt;ma_so");
        }

        /// <summary>Regenerates the search grid's SQL and returns its first clause.</summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>True only when OK passed the checks.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void LoadReportTemplate()
        {
            DataSet template = SysFunc.GetMauBC("Gltcd133");
            if (template == null || template.Tables.Count == 0) return;
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = template.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;
            // The template last marked default is preselected.
            for (int i = 0; i < template.Tables[0].DefaultView.Count; i++)
                if (template.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
        }

        private void FrmGltcdLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltcd133";
            GridSearch.tableList = "ct00";
            txtNgay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2355, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
            }
            else if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2360, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
            }
            else if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(2370, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
            }
            else if (!txtNgay_ct3.IsValueValid)
            {
                ExMessageBox.Show(2375, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct3.Focus();
            }
            else if (!txtNgay_ct4.IsValueValid)
            {
                ExMessageBox.Show(2380, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct4.Focus();
            }
            else if (txtNgay_ct3.Value is DateTime && txtNgay_ct4.Value is DateTime && (DateTime)txtNgay_ct3.Value > (DateTime)txtNgay_ct4.Value)
            {
                ExMessageBox.Show(2385, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct4.Focus();
            }
            else if (cboChon_mau.SelectedItem is DataRowView)
            {
                // The chosen template goes to the filter row (chon_mau) and its rule and group to
                // the StartUp, as in the family's filter.
                DataRowView t = (DataRowView)cboChon_mau.SelectedItem;
                (DataContext as DataTable).Rows[0]["chon_mau"] = t.Row["file_maubc"].ToString();
                StartUp.M_TT_QD = t.Row["tt_qd"].ToString();
                StartUp.NH_BC = t.Row["nh_bc"].ToString();
                bResult = true;
                Hide();
            }
        }
        /// <summary>
        /// Checks a formula of the report template: every operand between + and - must be a
        /// ma_so of the data. With notify a wrong formula is reported. (The family's rule, as in
        /// 291_Gltcd200's GltcdLoc.) Returns true when ma_so cannot be a key.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0) return true;
            try
            {
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.Write(e.Message);
                return true;
            }
            string[] arg = norm.Split("+-".ToCharArray());
            for (int i = 0; i < arg.Length; i++)
            {
                if (!data.Rows.Contains(arg[i]))
                {
                    if (notify) ExMessageBox.Show(2410, "Khai báo công thức sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Handlers are attached around Show and detached after it returns; the template list is
        /// reloaded afterwards to pick up the changes.
        /// </summary>
        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            manager.CommandView += manager_CommandView;
            manager.CommandInsert += manager_CommandInsert;
            manager.CommandCopy += manager_CommandCopy;
            manager.CommandModify += manager_CommandModify;
            manager.CommandExit += manager_CommandExit;
            manager.Show();
            manager.CommandView -= manager_CommandView;
            manager.CommandInsert -= manager_CommandInsert;
            manager.CommandCopy -= manager_CommandCopy;
            manager.CommandModify -= manager_CommandModify;
            manager.CommandExit -= manager_CommandExit;
            LoadReportTemplate();
        }

        void manager_CommandExit(object sender, EventArgs e)
        {
            CheckTemplate(ReportDataTemplate);
        }

        /// <summary>
        /// A line without a formula must be used in another line's formula, and a formula must
        /// name only existing codes. Stops at the first failing line after showing its message.
        /// </summary>
        private bool CheckTemplate(DataTable data)
        {
            // CheckNorm sets a primary key on the table it gets, so it works on a copy.
            DataTable temp = data.Copy();
            foreach (DataRow dr in data.Rows)
            {
                object formula = dr["cach_tinh"];
                object ma_so = dr["ma_so"];
                if (formula is DBNull || formula.ToString().Trim().Length == 0)
                {
                    if (!IsInFomula(temp, ma_so.ToString()))
                    {
                        ExMessageBox.Show(2400, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", ma_so.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }
                else if (!CheckNorm(temp, formula.ToString(), false))
                {
                    ExMessageBox.Show(2405, StartupBase.SysObj, string.Format("Khai báo sai chỉ tiêu: [{0}]!", ma_so.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>The codes and formulas of the template lines shown in the Manager.</summary>
        public DataTable ReportDataTemplate
        {
            get
            {
                DataView t = manager.FormDetail.DataGrid.DataSource as DataView;
                t.RowFilter = "ma_so NOT IS NULL";
                return t.ToTable(true, new string[] { "ma_so", "cach_tinh" }).Copy();
            }
        }

        /// <summary>Substring match: code 1 counts as used by the formula 10+11.</summary>
        private bool IsInFomula(DataTable data, string code)
        {
            foreach (DataRow dr in data.Rows)
            {
                object formula = dr["cach_tinh"];
                if (!(formula is DBNull) && formula.ToString().Trim().Length > 0 && formula.ToString().Contains(code.Trim()))
                    return true;
            }
            return false;
        }

        void manager_CommandView(DataRowView drv)
        {
            EditMau(drv, ActionTask.View);
        }

        void manager_CommandInsert(DataRowView drv)
        {
            EditMau(drv, ActionTask.Add);
        }

        void manager_CommandCopy(DataRowView drv)
        {
            EditMau(drv, ActionTask.Copy);
        }

        void manager_CommandModify(DataRowView drv)
        {
            EditMau(drv, ActionTask.Edit);
        }

        /// <summary>
        /// The line is edited in GltcdF through a one-row clone: OK copies it back, Cancel deletes
        /// an added or copied line and restores an edited one.
        /// </summary>
        private void EditMau(DataRowView drv, ActionTask mode)
        {
            object[] objs = drv.Row.ItemArray;
            DataRecord template = manager.ActiveRecordFrmListTemplate as DataRecord;
            string title = template.Cells[StartupBase.M_LAN == "V" ? 0 : 1].Value.ToString().Trim();
            title += " - " + (template.DataItem as DataRowView)["file_maubc"].ToString();
            if (mode == ActionTask.Edit)
                title += StartupBase.M_LAN == "V" ? " - Sửa" : " - Edit";
            else if (mode == ActionTask.View)
                title += StartupBase.M_LAN == "V" ? " - Xem" : " - View";
            else
            {
                title += StartupBase.M_LAN == "V" ? " - Thêm" : " - Add";
                // A copy takes the values of the active line but keeps its own id; a new line
                // belongs to the template selected in the list.
                if (mode == ActionTask.Copy && manager.FormDetail.ActiveRecord != null && manager.FormDetail.ActiveRecord.DataItem != null)
                {
                    object id = drv.Row["id"];
                    drv.Row.ItemArray = (manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;
                    drv.Row["id"] = id;
                }
                else drv.Row["mau_bc"] = template.Cells["file_maubc"].Value;
            }

            DataTable dtemp = drv.Row.Table.Clone();
            dtemp.Rows.Add(drv.Row.ItemArray);

            GltcdF frm = new GltcdF(mode);
            frm.DataContext = dtemp;
            frm.BindingSysObj = BindingSysObj;
            frm.Title = SysFunc.Cat_Dau(title);
            frm.Mode = mode;
            frm.ReportDataTemplate = ReportDataTemplate;
            frm.CodeIsExisted = new GltcdF.ValidateCode(CheckCode);
            if (!frm.ShowDialog())
            {
                if (mode == ActionTask.Add || mode == ActionTask.Copy)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else drv.Row.ItemArray = objs;
            }
            else drv.Row.ItemArray = dtemp.Rows[0].ItemArray;
        }

        /// <summary>True, with a warning, when the code is already a line of the template.</summary>
        private bool CheckCode(string ma_so)
        {
            if (ma_so.Trim() == "") return false;
            DataView t = manager.FormDetail.DataGrid.DataSource as DataView;
            if (t.Table.AsEnumerable().Any(r => r.RowState != DataRowState.Deleted && r["ma_so"].ToString() == ma_so))
            {
                ExMessageBox.Show(2415, StartupBase.SysObj, string.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            return false;
        }
    }
}
