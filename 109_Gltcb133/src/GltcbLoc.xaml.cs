using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmReport;

namespace Gltcb133
{
    /// <summary>
    /// Filter window of the balance sheet (TT133), in the pattern of the family's filters
    /// (075_Gltcb, 625_Gltcb200, 262_Gltcd133): the report date (FormFilter.M_NGAY_CT2), the
    /// period kind (txtKyBc 1..4), the unit, the currency layout (cbmau_bc 0/1), the report
    /// template (cboChon_mau, dmmaubc GLTCB133) and the search grid. OK checks the date, writes
    /// the chosen template into the filter row and its rule and group into StartUp, and hides;
    /// StartUp reads the rest from here.
    /// </summary>
    public partial class GltcbLoc : FormFilter
    {
        bool bResult = false;

        public GltcbLoc()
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
            DataSet template = SysFunc.GetMauBC("GLTCB133");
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

        private void FrmGltcbLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltcb133";
            GridSearch.tableList = "ct00";
            txtMaDVCS.SearchInit();
            txtNgay_ct2.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2225, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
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
    }
}
