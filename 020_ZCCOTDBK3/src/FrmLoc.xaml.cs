using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace ZCCOTDBK3
{
    /// <summary>
    /// Filter of the cost book: the period, the entry filter and kind (Loc_ps, Loai_ps, which start
    /// from the command's parameter), the unit and the lookup tab, handed as the procedure's
    /// @Condition to StartUp.CallGridVouchers, as 288_ZCCOTDTH1's FrmLoc builds them. The browse has one layout (Vbrowse1), so the form offers the one
    /// report form StartUp's Ctrl+R reads.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
            txtLoai_ps.Text = StartUp.Loai_ps;
            txtLoc_ps.Text = StartUp.Loc_ps;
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
            // "0" keeps entries whose ma_td4 is empty, "1" the rest; any other value adds nothing.
            if (txtLoc_ps.Text.Equals("0"))
                filter += " and ISNULL(ma_td4, '') = ''";
            else if (txtLoc_ps.Text.Equals("1"))
                filter += " and ISNULL(ma_td4, '') != ''";
            // "1" keeps debit entries, "2" credit ones; "*" adds nothing.
            if (txtLoai_ps.Text.Equals("1"))
                filter += " and (Ps_no <> 0)";
            else if (txtLoai_ps.Text.Equals("2"))
                filter += " and (Ps_co <> 0)";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filter += " and " + GridSearch.arrStrFilter[0];
            return filter;
        }
    }
}
