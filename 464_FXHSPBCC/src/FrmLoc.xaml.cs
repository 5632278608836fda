// Written for 464_FXHSPBCC (no part holds its FrmLoc): the filter StartUp.Run opens, in the pattern of the family's
// filter windows (its FA twin 471_FAHSPBTS's FrmLoc). OK checks the year and period, sets isok and hides the window, so Run reads
// the boxes and runs the menu's procedure; Cancel closes (isok stays false and Run shuts the module down).
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace FXHSPBCC
{
    public partial class FrmLoc : SmReport.FormFilter
    {
        public bool isok = false;

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
            txtNam.Value = DateTime.Today.Year;
            txtTuKy.Value = DateTime.Today.Month;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtKy_LostFocus(null, null);
            txtNam.Focus();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int iNam = (int)txtNam.nValue;
            int iKy = (int)txtTuKy.nValue;
            if (iNam < 1900)
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
            }
            else if (iKy <= 0 || iKy > 12)
            {
                ExMessageBox.Show(11, StartupBase.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
            }
            else
            {
                isok = true;
                this.Hide();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        }

        /// <summary>
        /// Shows the dates of the chosen period; out-of-range values blank the label.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            int iNam = (int)txtNam.nValue;
            int iKy = (int)txtTuKy.nValue;
            if (iNam < 1900 || iKy <= 0 || iKy > 12)
            {
                lblKyDes.Text = "";
                return;
            }
            lblKyDes.Text = string.Format("{0} -> {1}", NgayTC.StartOfPeriod(iNam, iKy).ToString("dd-MM-yyyy"),
                NgayTC.EndOfPeriod(iNam, iKy).ToString("dd-MM-yyyy"));
        }

        private void txtMa_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_ts.Text = txtMa_ts.RowResult == null ? "" : StartupBase.M_LAN == "V" ? txtMa_ts.RowResult["ten_cc"].ToString() : txtMa_ts.RowResult["ten_cc2"].ToString();
        }

        private void txtMa_bpts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_bpts.Text = txtMa_bpts.RowResult == null ? "" : StartupBase.M_LAN == "V" ? txtMa_bpts.RowResult["ten_bpts"].ToString() : txtMa_bpts.RowResult["ten_bpts2"].ToString();
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_dvcs.Text = txtMa_dvcs.RowResult == null ? "" : StartupBase.M_LAN == "V" ? txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
        }
    }
}
