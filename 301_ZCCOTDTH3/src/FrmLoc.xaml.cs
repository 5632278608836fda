using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace ZCCOTDTH3
{
    /// <summary>
    /// Filter of the report (after 020_ZCCOTDBK3's): the period, the unit and the lookup tab, handed
    /// as the procedure's @Condition to StartUp.CallGridVouchers. Ctrl+L shows it again with
    /// isFirstLoad false, so OK then refreshes the open browse.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT00";
            txtNgay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!IsDate(txtNgay_ct1.Value) || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(3735, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (!IsDate(txtNgay_ct2.Value) || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(3740, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(3745, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            Hide();
            StartUp.CallGridVouchers(isFirstLoad, txtNgay_ct1.Value, txtNgay_ct2.Value, GetFilter());
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private static bool IsDate(object value)
        {
            return value != null && !(value is DBNull) && value.ToString() != "";
        }

        /// <summary>"1=1" plus the unit (prefix) and the lookup tab's condition.</summary>
        public string GetFilter()
        {
            string filter = "1=1";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                filter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filter += " and " + GridSearch.arrStrFilter[0];
            return filter;
        }
    }
}
