/*
 * Date dialog that shows the ngay_ct of row FrmINSOCTPNF.iRow from DsTrans table 0 beside a new
 * date defaulting to today. On OK it checks the new date in a fixed order and closes with
 * DialogResult true only when every check passes. Each failed check shows a numbered message,
 * refocuses the new-date box and returns, so the dialog stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using SmVcLib4;

namespace INSOCTPNF
{
    /// <summary>
    /// Interaction logic for FrmCopy.xaml
    /// </summary>
    public partial class FrmCopy : Form
    {
        /// <summary>
        /// Static, so it still holds the chosen date after the dialog instance is gone; it is
        /// written before the last two checks, so a date they reject can remain here.
        /// </summary>
        public static DateTime ngay_ct;
        public FrmCopy()
        {
            InitializeComponent();
        }

        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct_old.Value = StartUpTrans.DsTrans.Tables[0].Rows[FrmINSOCTPNF.iRow]["ngay_ct"];
            txtNgay_ct_new.Value = DateTime.Now.Date;
            txtNgay_ct_new.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Rejects an unset date (default DateTime) or blank text first, before any range check
            // runs.
            if (txtNgay_ct_new.dValue == new DateTime() || string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim().ToString()))
            {
                ExMessageBox.Show(1320, "Ngày chứng từ mới không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
                return;
            }

            // Check Ngày khóa sổ
            ngay_ct = txtNgay_ct_new.dValue.Date;
            // Compares the date against the closing date through the shared StartupBase.SysObj.
            if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, ngay_ct.Date))
            {
                ExMessageBox.Show(1330, "Ngày chứng từ mới phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
                return;
            }
            // Check ngày chứng từ hợp lệ
            if (!txtNgay_ct_new.IsValueValid)
            {
                ExMessageBox.Show(1335, "Ngày chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
                return;
            }
            // Ngày chứng từ phải lớn hơn ngày mở sổ
            if (Convert.ToDateTime(txtNgay_ct_new.Value) < NgayTC.GetStartDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(1340, "Ngày chứng từ mới phải sau ngày mở sổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
                return;
            }

            // Reached only after all four checks pass; setting DialogResult closes the dialog with
            // a true result.
            DialogResult = true;
        }
    }
}
