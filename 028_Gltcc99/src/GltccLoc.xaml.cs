using System;
using System.Data;
using System.Windows;
using JalroTra;
using SmReport;

namespace Gltcc99
{
    /// <summary>
    /// Filter of the cash-flow statement, after Gltcc200's GltccLoc: the current period
    /// (M_NGAY_CT1/2), the comparison period and the year start (StartUp's Filter row, which is the
    /// DataContext), cumulative, unit, VND/FC form, the report template of GLTCC99 and the lookup
    /// tab. On a later show (Ctrl+L) OK rebuilds the query and refreshes the browse through Xuly.
    /// </summary>
    public partial class GltccLoc : FormFilter
    {
        public bool isFirstLoad = true;
        private bool bResult = false;

        public GltccLoc()
        {
            InitializeComponent();
            LoadReportTemplate();
        }

        public StartUp Xuly { get; set; }

        /// <summary>The lookup tab's condition.</summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter == null ? "" : GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>True after an OK that passed the date checks.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGltccLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltcc99";
            GridSearch.tableList = "ct00";
            // The comparison period starts as the current one a year earlier.
            txtNgay_ct1_LostFocus(null, null);
            txtNgay_ct2_LostFocus(null, null);
            txtNgay_ct1.Focus();
        }

        private void LoadReportTemplate()
        {
            DataSet ds = LorlaNor.SysFunc.GetMauBC(StartUp.TemplateId);
            if (ds.Tables.Count == 0) return;
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;
            // The template marked default is chosen.
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                if (ds.Tables[0].DefaultView[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
        }

        private static bool IsDate(object value)
        {
            return value != null && !(value is DBNull) && value.ToString() != "";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!IsDate(txtNgay_ct1.Value) || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2285, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (!IsDate(txtNgay_ct2.Value) || !txtNgay_ct2.IsValueValid)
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
            if (!txtNgay_ct3.IsValueValid || !txtNgay_ct4.IsValueValid
                || (IsDate(txtNgay_ct3.Value) && IsDate(txtNgay_ct4.Value) && (DateTime)txtNgay_ct3.Value > (DateTime)txtNgay_ct4.Value))
            {
                ExMessageBox.Show(2315, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct3.Focus();
                return;
            }
            DataRowView template = cboChon_mau.SelectedItem as DataRowView;
            if (template == null)
            {
                ExMessageBox.Show(2320, StartupBase.SysObj, "Chưa chọn mẫu báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cboChon_mau.Focus();
                return;
            }

            ((DataTable)DataContext).Rows[0]["chon_mau"] = template.Row["file_maubc"];
            StartUp.M_TT_QD = template.Row["tt_qd"].ToString();
            StartUp.NH_BC = template.Row["nh_bc"].ToString();
            StartUp.M_MAU_TT_QD = StartupBase.SysObj.GetOption("M_MAU_TT_QD") + "";
            // The chosen template becomes the default for the next run.
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(
                "UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
            cmd.Parameters.AddWithValue("@file_maubc", template.Row["file_maubc"]);
            cmd.Parameters.AddWithValue("@ma_maubc", template.Row["ma_maubc"]);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            bResult = true;
            if (!isFirstLoad)
            {
                Xuly.GenSql();
                Xuly.oBrowse_CTRL_R(null, null);
                StartUp._ngay_ct1 = DateTime.Parse(M_NGAY_CT1.ToString());
                StartUp._ngay_ct2 = DateTime.Parse(M_NGAY_CT2.ToString());
                StartUp.dtInfo.Rows[0]["ngay_ct1"] = StartUp._ngay_ct1;
                StartUp.dtInfo.Rows[0]["ngay_ct2"] = StartUp._ngay_ct2;
            }
            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>Closing only hides the window, so Ctrl+L can show the same one again.</summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }

        private void txtNgay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct1.IsFocusWithin) return;
            if (chk_AllowEdit_date.IsChecked == false && IsDate(txtNgay_ct1.Value))
                txtNgay_ct3.Value = ((DateTime)txtNgay_ct1.Value).AddMonths(-12);
        }

        private void txtNgay_ct2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct2.IsFocusWithin) return;
            if (chk_AllowEdit_date.IsChecked == false && IsDate(txtNgay_ct2.Value))
                txtNgay_ct4.Value = ((DateTime)txtNgay_ct2.Value).AddMonths(-12);
        }

        private void chk_AllowEdit_date_Click(object sender, RoutedEventArgs e)
        {
            if (chk_AllowEdit_date.IsChecked == false)
            {
                txtNgay_ct1_LostFocus(null, null);
                txtNgay_ct2_LostFocus(null, null);
            }
        }
    }
}
