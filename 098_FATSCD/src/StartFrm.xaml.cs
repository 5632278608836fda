/*
 * Filter dialog for asset increase and decrease dates: fields start from the StartUp static
 * values, both dates are checked on OK, and only then are all values written back to StartUp and
 * the dialog closed. Leaving the year box, or toggling either checkbox, recomputes the two dates
 * from that year; a checked box keeps its date as typed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using static JalroTra.Sys;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using NgayTC = LorlaNor.NgayTC;
using LordeVik;

namespace FATSCD
{
    public partial class StartFrm
    {
        #region Constructor

        public bool isClose = false;
        public StartFrm()
        {
            InitializeComponent();

         
            txtma_dvcs.Text = StartUp.M_MA_DVCS;
            txtngay_tang.Value = StartUp.Ngay_tang;
            txtngay_giam.Value = StartUp.Ngay_giam;
            chktang.IsChecked = StartUp.ischktang;
            chkgiam.IsChecked = StartUp.ischkgiam;
            // The help id is attached only when the menu type is not "KBTS".
            if (StartUp.Menu_type != "KBTS") ContextHelp.SetHelpId(this, "FATSCD_Loc_TDTS");
        }


        #endregion Constructor

       

        private void txtnum_GotFocus(object sender, RoutedEventArgs e)
        {
            var val = sender as XamMaskedEditor;
            // Selecting all on focus lets typing replace the whole masked value.
            val.SelectAll();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The unit name label is filled only if the lookup yields a row; otherwise it keeps
            // its current text.
            txtma_dvcs.SearchInit();
            if (txtma_dvcs.RowResult != null)
            {
                if (StartupBase.IsVie)
                    lblten_dvs.Text = txtma_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    lblten_dvs.Text = txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            }

            txtNam.Focus();
            // The dates are assigned from StartUp again on load, overriding any value set between
            // construction and load.
            txtngay_tang.Value = StartUp.Ngay_tang;
            txtngay_giam.Value = StartUp.Ngay_giam;
        }

        
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Null, DBNull and invalid values are all rejected; on failure focus moves to the bad
            // field and nothing is saved to StartUp.
            if (txtngay_tang.Value == null ||
                txtngay_tang.Value == DBNull.Value ||
                !txtngay_tang.IsValueValid)
            {
                ExMessageBox.Show(2240, "Ngày tăng tscđ không hợp lệ!",
                                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_tang.Focus();
                return;
            }

            if (txtngay_giam.Value == null ||
                txtngay_giam.Value == DBNull.Value ||
                !txtngay_giam.IsValueValid)
            {
                ExMessageBox.Show(2242, "Ngày giảm tscđ không hợp lệ!",
                                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_giam.Focus();
                return;
            }

            // Reached only after both dates pass, so StartUp is never left half updated.
            StartUp.M_MA_DVCS = txtma_dvcs.Text.Trim();
            StartUp.Ngay_tang = txtngay_tang.dValue;
            StartUp.Ngay_giam = txtngay_giam.dValue;
            StartUp.ischktang = chktang.IsChecked.Value;
            StartUp.ischkgiam = chkgiam.IsChecked.Value;
            DialogResult = true;
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clears the name when the code matches no row, so a stale name is not shown.
            if (txtma_dvcs.RowResult == null)
                lblten_dvs.Text = "";
            else
            {
                if (StartupBase.IsVie)
                    lblten_dvs.Text = txtma_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    lblten_dvs.Text = txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
            TinhNgayTangGiam();
        }

        private void TinhNgayTangGiam()
        {
            var __y = Data.ToInt(txtNam.Value);
            // A year of 1900 or below leaves both dates unchanged.
            if (__y <= 1900) return;
            var __dt = DateTime.Today;
            // The day is clamped to fit the month in the chosen year, e.g. today 29 Feb with year
            // 2023 gives 28 Feb 2023.
            __dt = new DateTime(__y, __dt.Month, Math.Min(__dt.Day, DateTime.DaysInMonth(__y, __dt.Month)));
            __dt = NgayTC.GetStartDate(__dt);
            // The end is twelve months after the start, less one day, e.g. start 1 Jan 2023 gives
            // 31 Dec 2023.
            var __dt_ket_thuc = __dt.AddMonths(12).AddDays(-1);
            // The increase date gets the period end and the decrease date gets the period start,
            // each only while its checkbox is unchecked.
            if (chktang.IsChecked != true) txtngay_tang.Value = __dt_ket_thuc;
            if (chkgiam.IsChecked != true) txtngay_giam.Value = __dt;

        }

        private void chk_ValueChanged(object sender, RoutedEventArgs e)
        {
            TinhNgayTangGiam();
        }

    }
}
