using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using SmReport;

namespace Gltctm133
{
    /// <summary>
    /// Filter window of the TT133 financial statements, after the TT200 sibling's
    /// (314_Gltctm200/src/Gltctm15Loc): the dates (M_NGAY_CT1/2 and the filter row's ngay_ct3/4),
    /// the unit, the report form and the saved template (TT133GltctmBak). OK checks the dates and
    /// hides; on a later opening (IsFirstLoad false) it runs StartUp.LoadReport(false).
    /// </summary>
    public partial class Gltctm15Loc : FormFilter
    {
        bool bResult = false;
        public Boolean IsFirstLoad = true;

        public Gltctm15Loc()
        {
            InitializeComponent();
            LoadReportTemplate();
            Dispatcher.BeginInvoke(new Action(() => txtMaDVCS.SearchInit()), System.Windows.Threading.DispatcherPriority.Background);
        }

        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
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

            bResult = true;
            Hide();
            if (!IsFirstLoad)
                StartUp.LoadReport(false);
        }

        private void FrmGltctm15Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltctm133";
            GridSearch.tableList = "ct00";
            txtNgay_ct1.Focus();
        }

        /// <summary>
        /// The saved templates of the report (TT133GltctmBak, the table Gltctm15Luu writes).
        /// </summary>
        private void LoadReportTemplate()
        {
            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand("SELECT * FROM TT133GltctmBak ORDER BY stt"));
            if (ds.Tables.Count == 0) return;
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "dien_giai" : "dien_giai2";
            cboChon_mau.ValuePath = "stt";
            cboChon_mau.SelectedIndex = 0;
        }

        /// <summary>
        /// An empty comparison start becomes the same date twelve months earlier.
        /// </summary>
        private void txtNgay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct1.Value is DateTime && !(txtNgay_ct3.Value is DateTime))
                txtNgay_ct3.Value = ((DateTime)txtNgay_ct1.Value).AddMonths(-12);
        }

        private void txtNgay_ct2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct2.Value is DateTime && !(txtNgay_ct4.Value is DateTime))
                txtNgay_ct4.Value = ((DateTime)txtNgay_ct2.Value).AddMonths(-12);
        }
    }
}
