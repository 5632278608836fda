using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmReport;

namespace Gltcd133
{
    /// <summary>
    /// Filter window of the cash-flow statement (TT133), in the pattern of the family's GltcdLoc
    /// (291_Gltcd200): the period (FormFilter.M_NGAY_CT1/2), the prior period and the year start
    /// (filter row ngay_ct3..5), cumulative or not (luy_ke), the unit, the currency layout
    /// (cbmau_bc 0/1), the report template (cboChon_mau, dmmaubc Gltcd133) and the search grid.
    /// OK checks the dates, writes the chosen template into the filter row and hides; the StartUp
    /// reads the rest from here.
    /// </summary>
    public partial class GltcdLoc : FormFilter
    {
        bool bResult = false;

        public GltcdLoc()
        {
            InitializeComponent();
            LoadReportTemplate();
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
    }
}
