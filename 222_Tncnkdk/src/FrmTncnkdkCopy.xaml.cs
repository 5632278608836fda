using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using JalroTra;
using SmReport;
using LorlaNor;

namespace Tncnkdk
{
    public partial class FrmTncnkdkCopy : Form
    {
        /// <summary>
        /// Becomes true only after the new date passes every check. Escape leaves it false, so the
        /// caller can tell a cancel from a copy.
        /// </summary>
        public static bool isCopy = false;

        /// <summary>
        /// Static, so the chosen date can still be read after the window closes.
        /// </summary>
        public static DateTime ngay_ct;

        public FrmTncnkdkCopy()
        {
            InitializeComponent();
            // Static, read by FrmTncnkdk after Closed: each opening starts as not copied.
            isCopy = false;
            Loaded += FrmTncnkdkCopy_Loaded;
        }

        //gan gia tri default
        void FrmTncnkdkCopy_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct_old.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[FrmTncnkdk.iRow]["ngay_ct"];
            txtNgay_ct_new.Value = DateTime.Now.Date;
            txtNgay_ct_new.Focus();
        }
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct_new.IsValueValid
               || txtNgay_ct_new.Value == System.DBNull.Value)
            {
                JalroTra.ExMessageBox.Show(1295, "Ngày chứng từ mới không hợp lệ!",
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                txtNgay_ct_new.SelectAll();
                return;
            }
            // The closed-book check runs before the opened-book check, and the first failure keeps
            // the dialog open.
            if (!LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct_new.dValue))
            {
                ExMessageBox.Show(1300, "Ngày hạch toán phải sau ngày khóa sổ!",
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                return;
            }
            if (!LorlaNor.SysFunc.CheckValidNgayMs(StartupBase.SysObj, txtNgay_ct_new.dValue))
            {
                ExMessageBox.Show(1305, "Ngày hạch toán phải sau ngày mở sổ!",
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                return;
            }

            ngay_ct   = DateTime.Parse(txtNgay_ct_new.Value.ToString());
            isCopy    = true;
            this.Close();
        }
        private void Form_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isCopy = false;
                this.Close();
            }
        }
    }
}
