/*
 * A dialog for one record that works in edit mode or in View mode. Before showing it, the caller
 * sets Mode and ActiveRow, and ActiveRow must hold a DateTime in ngay_tg. Form_Loaded sets up the
 * four lookup fields and the edit flag, and in View mode it moves focus to the OK button. In edit
 * mode, OK checks that a usage department is entered and that a date is given that is not earlier
 * than ngay_tg. It then stores that date in the shared static StartUp.ngay_kh. In View mode, OK
 * closes with DialogResult false.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmDefine;
using LorlaNor.SM.FrameBrowse;

namespace FXCC
{
	/// <summary>
	/// Interaction logic for FrmDccc.xaml
	/// </summary>
	public partial class FrmDccc : Form
    {
        /// <summary>
        /// This field is static, so each load of the form overwrites it with that form's resource,
        /// filled with the M_IP_SL option text from SysObj.
        /// </summary>
        public static CodeValueBindingObject M_IP_SL;

        #region trienkhai
        EditModeBindingObject FormInEditMode;
        public DataRowView ActiveRow { get; set; }
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;
        #endregion
        public FrmDccc()
        {
            this.InitializeComponent();
            #region trienkhai
            // The resource is looked up once in the constructor because Form_Loaded sets its
            // IsEditMode. Without it, that call would fail.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            #endregion
            
        }

        #region trienkhai va xu ly form Wpf
        protected void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // This check is skipped in View mode, so read-only viewing does not need a usage
            // department before OK closes the dialog.
            if (Mode != ActionTask.View && !txtma_bpcc.CheckLostFocus())
            {
                ExMessageBox.Show(1225, StartupBase.SysObj, "Chưa vào bộ phận sử dụng công cụ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_bpcc.IsFocus = true;
                return;
            }
            // In View mode, OK closes with DialogResult false and leaves StartUp.ngay_kh
            // untouched, so a read-only viewing never yields an accepted result.
            if (Mode == ActionTask.View)
            {
                IsCancel = false;
                DialogResult = false;
                return;
            }
            // Null and DBNull both count as "no date". This check must come before the DateTime
            // cast below, which would throw on either.
            if (txtngay_kh.Value == null || txtngay_kh.Value == DBNull.Value)
            {
                ExMessageBox.Show(280, StartupBase.SysObj, "Chưa vào ngày tính phân bổ", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_kh.Focus();
                return;
            }
            // CompareTo returns a negative number only when the date is strictly earlier. A date
            // equal to ngay_tg, for example the same day, is therefore accepted.
            if (((DateTime)txtngay_kh.Value).CompareTo((DateTime)ActiveRow["ngay_tg"]) < 0)
            {
                ExMessageBox.Show(285, StartupBase.SysObj, "Ngày tính phân bổ phải sau ngày mua!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_kh.Focus();
                return;
            }
            
            // Only a date that passed both checks reaches the shared static value.
            StartUp.ngay_kh = txtngay_kh.Value;

            IsCancel = false;
            DialogResult = true;
        }

        protected void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        #endregion
        #region Properties
        public ActionTask Mode { get; set; }
        #endregion

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_IP_SL = (CodeValueBindingObject)this.FindResource("M_IP_SL");
            M_IP_SL.Text = StartupBase.SysObj.GetOption("M_IP_SL").ToString();
           
            // Mode must be set before the form loads. Fields are editable in every mode except
            // View.
            FormInEditMode.IsEditMode = (Mode != ActionTask.View);
            // Each lookup is initialized first. Then its PreviewLostFocus handler is called
            // directly with null event args, which the handlers do not use, so the name labels
            // show the current codes right after loading.
            txtma_bpcc.SearchInit();
            txtma_bpcc_PreviewLostFocus(txtma_bpcc, null);
            txttk_cp.SearchInit();
            txttk_cp_PreviewLostFocus(txttk_cp, null);
            txtbpht.SearchInit();
            txtbpht_PreviewLostFocus(txtbpht, null);
            txtma_vv.SearchInit();
            txtma_vv_PreviewLostFocus(txtma_vv, null);

            var v = DataContext as DataView;
            // IsCancel is taken from the static StartUp.currActionTask, not from this form's Mode
            // property.
            IsCancel = StartUp.currActionTask != ActionTask.View;

            if (Mode == ActionTask.View)
            {
                txtma_bpcc.IsFocus = false;
                // The focus change is deferred to Background priority so it runs after loading and
                // layout have finished. This lets the OK button keep focus instead of a field.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdOk.ButtonType = JalroTra.ConfirmButtonType.Ok;
                    grdOk.pnlButton.btnOk.Focus();
                }),
                System.Windows.Threading.DispatcherPriority.Background);
            }
            
        }

        private void txtma_bpcc_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The label uses ten_bpts when M_LAN equals "V" and ten_bpts2 otherwise. It is left
            // empty when RowResult is null. The other three handlers follow the same pattern with
            // their own columns.
            tblten_bpcc.Text = (txtma_bpcc.RowResult == null ? "" : SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtma_bpcc.RowResult["ten_bpts"].ToString() : txtma_bpcc.RowResult["ten_bpts2"].ToString());
        }
        private void txttk_cp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblten_tk_cp.Text = (txttk_cp.RowResult == null ? "" : SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txttk_cp.RowResult["ten_tk"].ToString() : txttk_cp.RowResult["ten_tk2"].ToString());
        }
        private void txtbpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblten_bpht.Text = (txtbpht.RowResult == null ? "" : SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtbpht.RowResult["ten_bpht"].ToString() : txtbpht.RowResult["ten_bpht2"].ToString());
        }
        private void txtma_vv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblten_vv.Text = (txtma_vv.RowResult == null ? "" : SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtma_vv.RowResult["ten_vv"].ToString() : txtma_vv.RowResult["ten_vv2"].ToString());
        }

        /// <summary>
        /// Selecting all the text on focus means that typing replaces the whole number.
        /// </summary>
        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
	}
}
