/*
 * Collects the filter for the browse screen. The user picks a warehouse code and a unit code, and
 * each name label is filled from the row the lookup box returns: the first name column for
 * language V, the column ending in 2 otherwise. On OK the form stores the filter, the chosen
 * ma_kho and IsOK in StartUp's static fields. It then hides rather than closes, so StartUp.Run can
 * read those fields after ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Inlotsd0
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : JalroTra.Form
    {
        public bool IsOK = false;
        public StartFrm()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // M_NGAY_KY1 must already be loaded, because StartUp.Run sets it before showing this
            // form.
            txtNgay_Ky1.Text = StartUp.M_NGAY_KY1.ToShortDateString();
            txtMaKho.IsFocus = true;
            txtMaDvcs.Text = JalroTra.StartupBase.SysObj.M_ma_dvcs;
            txtMaDvcs.SearchInit();
            // The lost-focus handler is called directly with null arguments, which it does not
            // read, so the unit name is shown at load time.
            txtMaDvcs_PreviewLostFocus(txtMaDvcs, null);
        }
        private void txtTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKho.RowResult != null)
                lbTenKho.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            else lbTenKho.Text = "";

        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMaDvcs.Text.Trim().ToString()))
            {
                JalroTra.ExMessageBox.Show(4001, JalroTra.StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDvcs.IsFocus = true;
            }
            else
            {
                // For warehouse K01 and unit A this builds " 1=1  AND ma_kho like 'K01' AND
                // ma_dvcs like 'A' and nam =" followed by the year NgayTC.GetYearOfDate gives for
                // M_NGAY_KY1. Single quotes are doubled so each value stays inside its literal.
                StartUp.preFilter = " 1=1 ";
                if (!txtMaKho.Text.Equals(""))
                {
                    StartUp.preFilter = StartUp.preFilter + " AND ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "'";
                }
                if (!txtMaDvcs.Text.Equals(""))
                { StartUp.preFilter = StartUp.preFilter + " AND ma_dvcs like '" + txtMaDvcs.Text.Trim().Replace("'", "''") + "'"; }
                StartUp.preFilter += " and nam =" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                StartUp.ma_kho = txtMaKho.Text;
                IsOK = true;
                this.Hide();
            }
        }

        private void txtMaDvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaDvcs.RowResult != null)
                lbten_dvcs.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaDvcs.RowResult["ten_dvcs"].ToString() : txtMaDvcs.RowResult["ten_dvcs2"].ToString();
            else lbten_dvcs.Text = "";
        }
    }
}
