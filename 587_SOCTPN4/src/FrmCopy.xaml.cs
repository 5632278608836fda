// Written for 587_SOCTPN4 from the family twin 636_INCTPXE/src/FrmCopy.xaml.cs (isCopy made static: FrmSOCTPN4.EditDeletePrint.cs reads FrmCopy.isCopy).
using System;
using System.Windows;
using JalroTra;
using SmVoucherLib;

namespace SOCTPN4
{
    public partial class FrmCopy : JalroTra.Form
    {
        #region khai bao bien
        /// <summary>
        /// Static, as FrmSOCTPN4 reads it after the dialog closes: true only after the new date passes every check; Escape leaves it false.
        /// </summary>
        public static bool isCopy = false;
        #endregion
        /// <summary>
        /// Static, so the last accepted date is shared by every instance and stays after the dialog
        /// closes.
        /// </summary>
        public static DateTime ngay_ct;

        #region khoi tao
        public FrmCopy()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(frmCopy_Loaded);
            LorlaNor.SysFunc.LoadIcon(this);
        }

        void frmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            Title = LorlaNor.SysFunc.Cat_Dau(Title);
            // Shows the date of the current row, FrmSOCTPN4.iRow, in the transaction header table.
            txtNgay_ct_old.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[FrmSOCTPN4.iRow]["ngay_ct"];
            txtNgay_ct_new.Value = DateTime.Now.Date;
            txtNgay_ct_new.Focus();
        }
        #endregion

        #region Events
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // An empty value is rejected separately, because it can still count as valid.
            if (!txtNgay_ct_new.IsValueValid || txtNgay_ct_new.Value == DBNull.Value)
            {
                ExMessageBox.Show(1125, StartupBase.SysObj
                    , "Ngày chứng từ mới không hợp lệ!"
                    , "",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                txtNgay_ct_new.SelectAll();
                return;
            }
            // The closing-period check runs first, then the opening-period check; the first
            // failure shown is the only message the user sees.
            if (LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct_new.dValue) == false)
            {
                ExMessageBox.Show(1130, StartupBase.SysObj
                    , "Ngày hạch toán phải sau ngày khóa sổ!"
                    , "",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                return;
            }
            if (LorlaNor.SysFunc.CheckValidNgayMs(StartupBase.SysObj, txtNgay_ct_new.dValue) == false)
            {
                ExMessageBox.Show(1135, StartupBase.SysObj
                    , "Ngày hạch toán phải sau ngày mở sổ!"
                        , "",
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                return;
            }
            // Parses the text form of the value again using the current culture.
            ngay_ct = DateTime.Parse(txtNgay_ct_new.Value.ToString());
            isCopy = true;
            Close();
        }
        private void Form_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                isCopy = false;
                Close();
            }
        }
        #endregion
    }
}
