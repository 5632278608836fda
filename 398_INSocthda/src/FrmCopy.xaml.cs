using System;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using LorlaNor;

namespace INSocthda
{
    /// <summary>
    /// Asks for the date of the copy. FrmINSocthda.V_Copy opens it with ShowDialog and, on true,
    /// reads ngay_ct.
    /// </summary>
    public partial class FrmCopy : Form
    {
        public DateTime ngay_ct;

        public FrmCopy()
        {
            InitializeComponent();
        }

        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct_old.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[FrmINSocthda.iRow]["ngay_ct"];
            txtNgay_ct_new.Value = DateTime.Now.Date;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => txtNgay_ct_new.Focus()));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                ngay_ct = txtNgay_ct_new.dValue.Date;
                DialogResult = true;
            }
        }

        private bool CheckValid()
        {
            if (txtNgay_ct_new.Value == null || txtNgay_ct_new.Value.ToString() == "" || !txtNgay_ct_new.IsValueValid)
            {
                ExMessageBox.Show(865, StartupBase.SysObj, "Ngày chứng từ mới không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                return false;
            }
            if (StartUp.M_NGAY_BAT_DAU.HasValue && (txtNgay_ct_new.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct_new.dValue > StartUp.M_NGAY_KET_THUC))
            {
                ExMessageBox.Show(1024, StartupBase.SysObj, "Ngày hạch toán không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                return false;
            }
            if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct_new.dValue.Date))
            {
                ExMessageBox.Show(870, StartupBase.SysObj, "Ngày chứng từ mới phải sau ngày khóa sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
