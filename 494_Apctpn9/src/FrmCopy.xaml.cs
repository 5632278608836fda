/*
 * Dialog that asks for the date of a copied voucher. It shows the selected voucher's current date
 * and proposes today. On OK it checks the new date against the optional range chosen at startup,
 * the closing date and the start date. It then publishes the date through ngay_ct and isCopy for
 * the caller to read after the dialog closes; Cancel leaves isCopy false.
 */
using System;
using System.Windows;
using LorlaNor;
using System.Windows.Threading;
using JalroTra;

namespace Apctpn9
{
    public partial class FrmCopy : Form
    {
        public bool isCopy = false;
        public DateTime ngay_ct;
        public FrmCopy()
        {
            InitializeComponent();
        }

        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads the row at FrmApctpn9.iRow from the table's Rows collection, not from its
            // sorted or filtered view.
            this.txtNgay_ct_old.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[FrmApctpn9.iRow]["ngay_ct"];
            this.txtNgay_ct_new.Value = DateTime.Now.Date;
            // Focusing at Background priority defers it until loading and layout have finished.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => txtNgay_ct_new.Focus()));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid()) 
            {
                // Only the date part is kept, so any time part of the value is dropped.
                ngay_ct = DateTime.Parse(txtNgay_ct_new.Value.ToString()).Date;
                isCopy = true;
                this.Close();
            }
        }
        private bool CheckValid()
        {
            bool _flag = true;
            if (_flag)
            {
                // A null or empty value fails first; because _flag is tested before ToString
                // below, a null value never reaches that call.
                if (txtNgay_ct_new.Value == null || txtNgay_ct_new.Value.ToString() == "")
                {
                    ExMessageBox.Show(860, StartupBase.SysObj, "Ngày chứng từ mới không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    _flag = false;
                    txtNgay_ct_new.Focus();
                }
            }
            if (_flag && txtNgay_ct_new.Value.ToString() != "")
            {
                if (!txtNgay_ct_new.IsValueValid)
                {
                    ExMessageBox.Show(575, StartupBase.SysObj, "Ngày hạch toán không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    _flag = false;
                    txtNgay_ct_new.Focus();
                }

                // Applies only when a period was confirmed in the startup date prompt; dates
                // outside M_NGAY_BAT_DAU to M_NGAY_KET_THUC fail.
                if (StartUp.M_NGAY_BAT_DAU.HasValue)
                {
                    if (!txtNgay_ct_new.IsValueValid || txtNgay_ct_new.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct_new.dValue > StartUp.M_NGAY_KET_THUC)
                    {
                        ExMessageBox.Show(1024, StartupBase.SysObj, "Ngày hạch toán không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        _flag = false;
                        txtNgay_ct_new.Focus();
                    }
                }
                if (!txtNgay_ct_new.IsValueValid)
                {
                    ExMessageBox.Show(865, StartupBase.SysObj, "Ngày chứng từ mới không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    _flag = false;
                    txtNgay_ct_new.Focus();
                    txtNgay_ct_new.SelectAll();
                }
                else if (_flag && !SysFunc.CheckValidNgayKs(StartupBase.SysObj, Convert.ToDateTime(txtNgay_ct_new.dValue)))
                {
                    ExMessageBox.Show(870, StartupBase.SysObj, "Ngày chứng từ mới phải sau ngày khóa sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    _flag = false;
                    txtNgay_ct_new.Focus();
                    txtNgay_ct_new.SelectAll();
                }

                // NgayTC.GetStartDate derives the lower bound from M_ngay_ct0, which Run loads
                // from the system variables.
                if (_flag && Convert.ToDateTime(txtNgay_ct_new.dValue) < NgayTC.GetStartDate(StartUp.M_ngay_ct0))
                {
                    ExMessageBox.Show(875, StartupBase.SysObj, "Ngày chứng từ mới phải sau ngày mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    _flag = false;
                    txtNgay_ct_new.Focus();
                    txtNgay_ct_new.SelectAll();
                }
            }
            return _flag;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isCopy = false;
            this.Close();
        }
    }
}
