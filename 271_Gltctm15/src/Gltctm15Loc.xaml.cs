using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using SmReport;

namespace Gltctm15
{
    /// <summary>
    /// Filter of the cash-flow statement: period (M_NGAY_CT1/2), comparison period and offset
    /// (row 0 of StartUp's dtFilter), unit, report form (M_MAU_BC_NT) and the saved template
    /// (cboChon_mau, from QD15GltctmBak as the TT200/TT133 siblings read theirs). ShowDialog
    /// answers whether OK passed its checks. Written after the GL sibling Gltctm200's
    /// Gltctm15Loc.
    /// </summary>
    public partial class Gltctm15Loc : FormFilter
    {
        bool bResult = false;

        public Gltctm15Loc()
        {
            InitializeComponent();
            LoadReportTemplate();
        }

        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>
        /// True only when OK passed every check.
        /// </summary>
        public new bool ShowDialog()
        {
            bResult = false;
            base.ShowDialog();
            return bResult;
        }

        private void FrmGltctm15Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltctm15";
            GridSearch.tableList = "ct00";
            txtMaDVCS.SearchInit();
            txtNgay_ct1.Focus();
        }

        private void LoadReportTemplate()
        {
            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand("SELECT * FROM QD15GltctmBak ORDER BY stt"));
            if (ds == null || ds.Tables.Count == 0) return;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2";
            cboChon_mau.ValuePath = "stt";
            cboChon_mau.SelectedIndex = 0;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2355, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2360, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(2370, StartupBase.SysObj, "Chứng từ từ ngày phải nhỏ hơn đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            // The comparison dates are optional; StartUp falls back to twelve months earlier.
            if (!txtNgay_ct3.IsValueValid)
            {
                ExMessageBox.Show(2375, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct3.Focus();
                return;
            }
            if (!txtNgay_ct4.IsValueValid)
            {
                ExMessageBox.Show(2380, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct4.Focus();
                return;
            }
            if (txtNgay_ct3.Value is DateTime && txtNgay_ct4.Value is DateTime && (DateTime)txtNgay_ct3.Value > (DateTime)txtNgay_ct4.Value)
            {
                ExMessageBox.Show(2385, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct4.Focus();
                return;
            }
            if (cboChon_mau.Value == null)
            {
                ExMessageBox.Show(2390, StartupBase.SysObj, "Chưa chọn mẫu báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cboChon_mau.Focus();
                return;
            }
            M_MAU_BC_NT = Convert.ToInt32(cbmau_bc.Value);
            bResult = true;
            Hide();
        }

        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            Gltctm15Mau frm = new Gltctm15Mau();
            if (StartupBase.M_LAN != "V")
                frm.Title = "Report page list";
            frm.ShowDialog();
        }

        /// <summary>
        /// An empty comparison start defaults to twelve months before the period start.
        /// </summary>
        private void txtNgay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct1.IsFocusWithin || !(txtNgay_ct1.Value is DateTime)) return;
            if (!(txtNgay_ct3.Value is DateTime))
                txtNgay_ct3.Value = ((DateTime)txtNgay_ct1.Value).AddMonths(-12);
        }

        private void txtNgay_ct2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct2.IsFocusWithin || !(txtNgay_ct2.Value is DateTime)) return;
            if (!(txtNgay_ct4.Value is DateTime))
                txtNgay_ct4.Value = ((DateTime)txtNgay_ct2.Value).AddMonths(-12);
        }
    }
}
