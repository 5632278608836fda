using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace Gltctm48
{
    /// <summary>
    /// Filter of the notes to the financial statements (QĐ48), after the family's Gltctm15Loc:
    /// period (M_NGAY_CT1/2), unit and report form (M_MAU_BC_NT). ShowDialog answers whether OK
    /// passed its checks.
    /// </summary>
    public partial class Gltctm48Loc : FormFilter
    {
        bool bResult = false;

        public Gltctm48Loc()
        {
            InitializeComponent();
        }

        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>True only when OK passed every check.</summary>
        public new bool ShowDialog()
        {
            bResult = false;
            base.ShowDialog();
            return bResult;
        }

        private void FrmGltctm48Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltctm48";
            GridSearch.tableList = "ct00";
            txtMaDVCS.SearchInit();
            txtNgay_ct1.Focus();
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
            M_MAU_BC_NT = Convert.ToInt32(cbmau_bc.Value);
            bResult = true;
            Hide();
        }
    }
}
