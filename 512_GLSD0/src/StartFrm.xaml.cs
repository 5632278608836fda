using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace GLSD0
{
    /// <summary>
    /// Start window: account and unit of the opening balances. OK puts the condition (account
    /// prefix, the year of M_NGAY_KY1, the unit) in StartUp.preFilter and the unit in
    /// StartUp.strMa_dvcs, then hides; StartUp reads txtMa_dvcs for Glsd0_UpdateTK. Cancel, Esc
    /// or closing set isClosed. Written after the family's Arsd0 StartFrm.
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        public bool isClosed = false;

        public StartFrm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            txtNgay_Ky1.Text = StartUp.M_NGAY_KY1.ToShortDateString();
            if (txtMa_dvcs.Text.Trim() == "") txtMa_dvcs.Text = StartUp.M_MA_DVCS;
            txtMa_dvcs.SearchInit();
            txtMa_dvcs_PreviewLostFocus(null, null);
            txtTaiKhoan.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtMa_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(1810, StartupBase.SysObj, "Mã đơn vị không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_dvcs.IsFocus = true;
                return;
            }
            StartUp.preFilter = " 1=1 ";
            if (!string.IsNullOrEmpty(txtTaiKhoan.Text.Trim()))
                StartUp.preFilter += " AND tk like '" + txtTaiKhoan.Text.Trim().Replace("'", "''") + "%'";
            StartUp.preFilter += " AND nam = " + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
                StartUp.preFilter += " AND ma_dvcs = '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "'";
            StartUp.strMa_dvcs = txtMa_dvcs.Text.Trim();
            StartUp.ma_tk = txtTaiKhoan.Text.Trim();
            // Hidden, not closed: Form_Closed marks a cancel.
            this.Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClosed = true;
            this.Close();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                isClosed = true;
                this.Close();
            }
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            isClosed = true;
        }

        private void txtTaiKhoan_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbTenTaiKhoan.Text = txtTaiKhoan.RowResult == null ? "" : txtTaiKhoan.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbTenDVCS.Text = txtMa_dvcs.RowResult == null ? "" : txtMa_dvcs.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }
    }
}
