using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmReport;

namespace COPHITH1
{
    /// <summary>
    /// Filter of the cost summary by expense item, after COdynamicTH1's FrmLoc: the period, the
    /// account, its counter-accounts and the accounts not reduced, debit or credit, the unit, the
    /// report form and the lookup tab. OK hands them to StartUp.CallGridVouchers, which opens the
    /// browse; Ctrl+R reads the name, unit, dates and GetAdvFilter again.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNoCo.Text = "1";
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT00";
            TxtStartDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!IsDate(TxtStartDateTime.Value) || !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(10, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }
            if (!IsDate(TxtEndDateTime.Value) || !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(15, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(35, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            if (string.IsNullOrEmpty(txtTk.Text.Trim()) || !txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(120, "Tài khoản không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return;
            }
            // As 493's frmLoc: whatever parses from the box, so 0 reaches StartUp's NoCo == 0 layouts.
            int noCo = 1;
            int.TryParse(txtNoCo.Text.Trim(), out noCo);
            // Form 0 is the first browse layout (KindReport true), 1 the foreign-currency one.
            bool kindReport = !cbMauBaoCao2.Value.ToString().Equals("1");
            Hide();
            StartUp.CallGridVouchers(txtTk.Text.Trim(), txtTkDu.Text.Trim(), txtTkKoGT.Text.Trim(), noCo, lblNameAccount.Text,
                txtMaDVCS.Text.Trim(), TxtStartDateTime.Value, TxtEndDateTime.Value, GetAdvFilter(), kindReport);
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private static bool IsDate(object value)
        {
            return value != null && !(value is DBNull) && value.ToString() != "";
        }

        /// <summary>The lookup tab's condition, "1=1" when it has none.</summary>
        public string GetAdvFilter()
        {
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                return GridSearch.arrStrFilter[0];
            return "1=1";
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblNameAccount.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box reverts to 1, the debit side, as 493's frmLoc.
            if (string.IsNullOrEmpty(txtNoCo.Text.Trim())) txtNoCo.Text = "1";
        }
    }
}
