/*
 * A modal WPF dialog that edits the first row of a DataTable bound as its DataContext. That row
 * holds a date range, a batch number with an optional auto-numbering prefix, account,
 * contra-account, unit, department and project codes, and a list of voucher codes. After Loaded,
 * queued work fills each lookup box's name label and decides whether the project box is enabled.
 * OK runs CheckValid, left-pads the batch number and sets bIsOK, which the hiding ShowDialog
 * returns once the window closes. Name labels read the primary name column when StartupBase.M_LAN
 * is "V" and the column ending in 2 otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using JalroTra;
using SmErrorLib;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using LorlaNor;
using System.Windows.Threading;
using System.Diagnostics;
using SmDefine;
using System.Windows.Markup;


namespace Glgsctctgs
{
    /// <summary>
    /// Interaction logic for GlgsdkctF3.xaml
    /// </summary>
    public partial class GeneralLedgerVoucherForm : Form
    {
        #region ---------Variable---------
        /// <summary>
        /// Set once in the constructor. In View mode OK closes the dialog without validating, and
        /// the description box becomes read-only.
        /// </summary>
        public ActionTask Mode { get; set; }
        #endregion

        /// <summary>
        /// Stays false unless OK passes CheckValid, so closing with Escape or in View mode makes
        /// ShowDialog return false.
        /// </summary>
        bool bIsOK = false;
        
        public GeneralLedgerVoucherForm(ActionTask mode)
        {
            InitializeComponent();

            Mode = mode;
            // Queued at Background priority, so these settings are applied after higher-priority
            // dispatcher work already waiting for the newly built controls.
            Dispatcher.BeginInvoke(new Action(() => 
            {
                if (Mode == ActionTask.View) grdMain.ButtonType = 1; // GridViewButtonType.Close: one Close button
                txtDien_giai.IsReadOnly = (Mode == ActionTask.View);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// A dependency property so XAML can bind to it; its default is false.
        /// </summary>
        public static readonly DependencyProperty IsEditModeProperty = DependencyProperty.Register("IsEditMode", typeof(bool), typeof(GeneralLedgerVoucherForm), new UIPropertyMetadata(false));
        public bool IsEditMode
        {
            get { return (bool)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }

        #region ---------Form Events---------
        /// <summary>
        /// Declared with new, so it hides the base method rather than overriding it; a caller
        /// holding the window as a Form runs the base ShowDialog and does not get this bool back.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects a DataTable with at least one row; every read and check goes through
            // Rows[0].
            DataTable dt = this.DataContext as DataTable;

            // These two values feed only the debug trace below.
            object _ngay_ct1 = dt.Rows[0]["ngay_ctgs1"];
            object _ngay_ct2 = dt.Rows[0]["ngay_ctgs2"];

            System.Diagnostics.Debug.WriteLine(string.Format("GlgsctctgsF3: {0} - {1}", _ngay_ct1, _ngay_ct2));
            txtNgay_ct1.Focus();
            // Trimming removes padding such as the left padding OK adds, so the user edits the
            // bare number.
            txtSo_lo.Text = txtSo_lo.Text.Trim();

            // Each handler reads its box's RowResult, so SearchInit is called first in every pair.
            // The handlers are called directly with null event args, which none of them read.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Kích hoạt việc fill dữ liệu vào control.
                this.txtMa_dvcs.SearchInit();
                this.txtMa_dvcs_LostFocus(this.txtMa_dvcs, null);

                this.txtTk.SearchInit();
                this.txtTk_LostFocus(this.txtTk, null);

                this.txtTk_du.SearchInit();
                this.txtTk_du_LostFocus(this.txtTk_du, null);

                this.txtMa_bpht.SearchInit();
                this.txtMa_bpht_LostFocus(this.txtMa_bpht, null);

                this.txtMa_vv.SearchInit();
                this.txtMa_vv_LostFocus(this.txtMa_vv, null);

                // The project box is enabled when the product code is "FA", or when registration
                // data exists and its row 18 content, trimmed, is not "FK". Otherwise it is
                // disabled.
                if (StartupBase.SysObj.VersionInfo.Rows[0]["product_code"].ToString().Equals("FA")
                    || (StartUp.dtRegInfo != null && !StartUp.dtRegInfo.Rows[18]["content"].ToString().Trim().Equals("FK")))
                    txtMa_vv.IsEnabled = true;
                else
                    txtMa_vv.IsEnabled = false;

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// In View mode the dialog closes straight away and bIsOK stays false.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (Mode == ActionTask.View)
            {
                this.Close();
                return;
            }

            if (!CheckValid()) return;

            // Pads with spaces to at least StartUp.lo_size characters. For example, with lo_size
            // 8, "123" becomes five spaces followed by 123; longer text is left unchanged.
            txtSo_lo.Text = txtSo_lo.Text.Trim().PadLeft(StartUp.lo_size);
            bIsOK = true;
            this.Close();
        }

        /// <summary>
        /// Kiem tra du lieu nguoi dung da nhap dung yeu cau chua.
        /// </summary>
        private bool CheckValid()
        {
            // Each check also tests flag, so only the first failure shows a message and moves
            // focus; all later checks are skipped.
            bool flag = true;

            DataTable dt = this.DataContext as DataTable;

            // An indeterminate auto-number checkbox counts as unchecked here, because of ?? false.
            if (flag && (chkSo_tu_dong.IsChecked ?? false) && txtStt.Text.Trim() == "")
            {
                ExMessageBox.Show(1860, StartupBase.SysObj, "Chưa nhập tiếp đầu ngữ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtStt.Focus();
            }


            // Check ngày ct
            object _ngay_ct1 = dt.Rows[0]["ngay_ct1"];
            if (flag && (_ngay_ct1 == null || _ngay_ct1 is DBNull || _ngay_ct1.ToString() == ""))
            {
                ExMessageBox.Show(860, StartupBase.SysObj, "Ngày CTGS không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct1.Focus();
            }

            // The bound row value can be set while the editor's own text is invalid, so both are
            // checked.
            if (flag && !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(865, StartupBase.SysObj, "Ngày CTGS không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct1.SelectAll();
                txtNgay_ct1.Focus();
            }

            DateTime dtNgay_ct1 = new DateTime();
            // Parsed once and reused by the lock-date, range and order checks. If an earlier check
            // failed it stays at DateTime.MinValue, but every later use is also guarded by flag.
            if (flag) dtNgay_ct1 = Convert.ToDateTime(txtNgay_ct1.Value);

            // Ngay ct phai > ngay khoa so
            if (flag && !SysFunc.CheckValidNgayKs(StartupBase.SysObj, dtNgay_ct1))
            {
                ExMessageBox.Show(870, StartupBase.SysObj, "Ngày CTGS phải sau ngày khóa sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct1.Focus();
            }

            // Ko nam giua ngay ngay_ctgs1 - ngay_ctgs2
            if (flag && (dtNgay_ct1 < StartUp._ngay_ctgs1 || dtNgay_ct1 > StartUp._ngay_ctgs2))
            {
                // Both bounds are inclusive: a date equal to StartUp._ngay_ctgs1 or _ngay_ctgs2
                // passes.
                ExMessageBox.Show(875, StartupBase.SysObj, "Ngày CTGS không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct1.Focus();
            }

            // Check ngày ct
            object _ngay_ct2 = dt.Rows[0]["ngay_ct2"];
            if (flag && (_ngay_ct2 == null || _ngay_ct2 is DBNull || _ngay_ct2.ToString() == ""))
            {
                ExMessageBox.Show(880, StartupBase.SysObj, "Ngày CTGS không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct2.Focus();
            }


            if (flag && !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(885, StartupBase.SysObj, "Ngày CTGS không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct2.SelectAll();
                txtNgay_ct2.Focus();
            }

            DateTime dtNgay_ct2 = new DateTime();
            if (flag) dtNgay_ct2 = Convert.ToDateTime(txtNgay_ct2.Value);

            // Ko nam giua ngay ngay_ctgs1 - ngay_ctgs2
            if (flag && (dtNgay_ct2 < StartUp._ngay_ctgs1 || dtNgay_ct2 > StartUp._ngay_ctgs2))
            {
                ExMessageBox.Show(890, StartupBase.SysObj, "Ngày CTGS không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct2.Focus();
            }

            // ngay_ct1 > ngay_ct2
            if (flag && dtNgay_ct1 > dtNgay_ct2)
            {
                // Equal start and end dates pass. Only a start date later than the end date fails,
                // and focus then goes back to the start date.
                ExMessageBox.Show(895, StartupBase.SysObj, "Ngày CTGS không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtNgay_ct1.Focus();
            }

            // So_lo khong dc trong neu so_tu_dong = 0
            if (flag && chkSo_tu_dong.IsChecked == false)
            {
                // Reads the bound row rather than the text box. The check runs only when auto
                // numbering is explicitly unchecked, so an indeterminate checkbox skips it.
                object so_lo = dt.Rows[0]["so_lo"];
                if (so_lo == null || so_lo is DBNull || so_lo.ToString().Trim() == "")
                {
                    ExMessageBox.Show(900, StartupBase.SysObj, "Chưa nhập số c.từ ghi sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtSo_lo.Focus();
                    flag = false;
                }
            }

            

            // Kiem tra du lieu hop le: Tai khoan, TK doi ung
            if (flag && !txtTk.CheckLostFocus()) 
            {
                ExMessageBox.Show(905, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtTk.IsFocus = true;
            }

            if (flag && !txtTk_du.CheckLostFocus())
            {
                ExMessageBox.Show(910, StartupBase.SysObj, "Tài khoản đối ứng không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtTk_du.IsFocus = true;
            }

            // The project code is checked even when its box is disabled. The unit and department
            // codes are not validated here.
            if (flag && !txtMa_vv.CheckLostFocus())
            {
                ExMessageBox.Show(915, StartupBase.SysObj, "Mã dự án không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txtMa_vv.IsFocus = true;
            }

            return flag;
        }

        private void btnSelectVoucherID_Click(object sender, RoutedEventArgs e)
        {
            // The codes go to the module's voucher picker (VoucherListSelector) as one string; the
            // text is replaced with the codes ticked when it closes.
            txtMa_ct_gs.Text = new VoucherListSelector().Show(txtMa_ct_gs.Text.Trim());
            // After the picker closes, focus moves on to the account box.
            txtTk.IsFocus = true;
        }

        #endregion

        private void txtStt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The number is rebuilt only while txtNgay_ct1.Value holds a DateTime.
            // This also fires when binding sets the prefix text.
            if (!(txtNgay_ct1.Value is DateTime)) return;
            txtSo_lo.Text = StartUp.GetSo_lo(txtStt.Text, (DateTime)txtNgay_ct1.Value);
        }

        private void txtStt_LostFocus(object sender, RoutedEventArgs e)
        {
            // A read-only prefix box leaves the batch number untouched when it loses focus.
            if ((sender as TextBox).IsReadOnly) return;
            // The null args are safe because the TextChanged handler never reads e.
            txtStt_TextChanged(sender, null);
        }

        private void txtUu_tien_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty label means no lookup row, for example when the code is cleared or not
            // found.
            if (txtTk.RowResult == null) txtten_tk.Text = "";

            else
            {
                if (StartupBase.M_LAN == "V") txtten_tk.Text = txtTk.RowResult["ten_tk"].ToString();
                else txtten_tk.Text = txtTk.RowResult["ten_tk2"].ToString();
            }

        }

        private void txtTk_du_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTk_du.RowResult == null) txtten_tk_du.Text = "";

            else
            {
                if (StartupBase.M_LAN == "V") txtten_tk_du.Text = txtTk_du.RowResult["ten_tk"].ToString();
                else txtten_tk_du.Text = txtTk_du.RowResult["ten_tk2"].ToString();
            }
        }

        private void txtMa_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_vv.RowResult == null) txtten_vv.Text = "";

            else
            {
                if (StartupBase.M_LAN == "V") txtten_vv.Text = txtMa_vv.RowResult["ten_vv"].ToString();
                else txtten_vv.Text = txtMa_vv.RowResult["ten_vv2"].ToString();
            }
        }

        private void txtMa_bpht_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_bpht.RowResult == null) txtten_bpht.Text = "";

            else
            {
                if (StartupBase.M_LAN == "V") txtten_bpht.Text = txtMa_bpht.RowResult["ten_bpht"].ToString();
                else txtten_bpht.Text = txtMa_bpht.RowResult["ten_bpht2"].ToString();
            }
        }

        private void txtNo_co_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box is reset to 1 when it loses focus.
            if (txtNo_co.Text.Trim() == "") txtNo_co.Value = 1;
        }

        private void txtLoc_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box is reset to 2 when it loses focus.
            if (txtLoc.Text.Trim() == "") txtLoc.Value = 2;
        }

        private void this_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Escape closes the dialog; Shift+Escape or Ctrl+Escape does nothing.
            // bIsOK stays false, so ShowDialog returns false.
            if (e.Key == Key.Escape && System.Windows.Input.Keyboard.Modifiers == ModifierKeys.None) this.Close();
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            // Uses sender instead of the field. The Loaded callback passes txtMa_dvcs explicitly,
            // so both paths refer to the same box.
            var al = sender as AutoCompleteTextBox;
            if (al.RowResult == null)
            {
                 txtTen_dvcs.Text = "";
            }
            else
            {
                // A missing name column is only logged to debug output, and the label keeps its
                // previous text.
                try
                {
                    if (StartupBase.M_LAN == "V")
                        txtTen_dvcs.Text = al.RowResult["ten_dvcs"].ToString();
                    else txtTen_dvcs.Text = al.RowResult["ten_dvcs2"].ToString();
                }
                catch (Exception x)
                {
                    Debug.WriteLine(x.Message);
                }
            }

        }
    }
}
