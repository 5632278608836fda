/*
 * A filter dialog collects a date range, a starting document number, a list of voucher codes and a
 * prefix, padding width and suffix for numbering, checks them on OK, and reports the outcome
 * through ShowDialog's return value. Choosing a number series in txtMa_qs copies that series'
 * stored values into the fields and locks the zero-padding flag. Each edit to the pattern parts
 * re-runs GenTransform, which rebuilds the sample number shown in tblTransformEx. Success shows a
 * completion message for whatever code runs the job afterwards.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using JalroTra;
using LorlaNor;
using SmReport;

namespace zcAutoso_ct
{
    public partial class zcAutoso_ctLoc : SmReport.FormFilter
    {
        #region Properties
        /// <summary>
        /// Set to true only in ConfirmGridView_OnOk once every check passes; ShowDialog returns it.
        /// </summary>
        Boolean bResult = false;
        string _proc;
        public string Procedure
        {
            get { return _proc; }
            set { _proc = value; }
        }
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Held in a field so oDanhSachMaCT_Closed can read the chosen codes back from the same
        /// instance.
        /// </summary>
        DanhSachMaCT oDanhSachMaCT = null;
        #endregion


        #region Constructor
        public zcAutoso_ctLoc()
        {
            InitializeComponent();
            ActiveMainForm = false;
        }
        #endregion


        #region Events
        /// <summary>
        /// Checks run in this order and stop at the first failure, which shows its message and
        /// focuses the matching control; the dialog hides only when all of them pass.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(005, "Từ ngày không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
            }
            else if (!txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(010, "Đến ngày không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
            }
            else if (txtNgay_ct1.dValue > txtNgay_ct2.dValue)
            {
                ExMessageBox.Show(015, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
            }
            // Check ngày khóa sổ tìm kiếm
            else if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct1.dValue))
            {
                ExMessageBox.Show(870, "Từ ngày phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
            }
            else if (txtso_ct1.Value.ToString().Length>12)
            {
                ExMessageBox.Show(023, "Số chứng từ bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
            }
            else if (Convert.ToDecimal(txtso_ct1.Value) <= 0)
            {
                ExMessageBox.Show(020, "Số chứng từ bắt đầu phải lớn hơn hoặc bằng 1", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct1.Focus();
            }
            else if (string.IsNullOrEmpty(txtma_cts.Text))
            {
                ExMessageBox.Show(025, "Chưa chọn danh sách chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                btnma_cts.Focus();
            }
            else if (txtExpr1.Text.Trim().Length + this.txttransform.nValue + txtExpr2.Text.Trim().Length > StartupBase.SysObj.GetDatabaseFieldLength("so_ct"))
            {
                ExMessageBox.Show(030, "Chiều dài số chứng từ vượt quá giới hạn cho phép!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtExpr1.Focus();
            }
            else
            {
                // Hiding ends the modal ShowDialog call while keeping the window and its field
                // values in place.
                bResult = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Blocks on the base dialog, then returns bResult rather than the base result.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// Defaults the start number and width to 1, fills the unit name and builds the first
        /// sample number.
        /// </summary>
        private void FrmzcAutoso_ctLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtso_ct1.Value = 1;
            txttransform.Value = 1;
            txtMa_dvcs.SearchInit();
            // Passing nulls works because the handler ignores both arguments.
            txtMa_dvcs_PreviewLostFocus(null, null);
            txtNgay_ct1.Focus();
            GenTransform(this.txtExpr1.Text, txtExpr2.Text, this.txtAppendZero.Text, Convert.ToInt32(txtso_ct2.nValue));
        }

        public void Success()
        {
            ExMessageBox.Show(1495, JalroTra.StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Selects the whole number when a numeric box gains focus, so typing replaces it.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as JalroTra.NumericTextBox).SelectAll();
        }


        private void txtTinh_giatb_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied masked box is refilled with the first character of its input mask.
            JalroTra.MaskedTextBox obj = sender as JalroTra.MaskedTextBox;
            if (obj.Text.Trim() == "")
                obj.Text = obj.InputMask.Substring(0, 1);
        }

        /// <summary>
        /// Reads the sample number from txtso_ctEx and the width from txttransform directly; with
        /// expr1 "HD", sample 7, width 4 and append_zero "1" the result is "HD0007" followed by
        /// expr2.
        /// </summary>
        public void GenTransform(string strExpr1, string strExpr2, string append_zero, int so_ct2)
        {
            if (append_zero == "1")
                tblTransformEx.Text = strExpr1.Trim() + txtso_ctEx.nValue.ToString().PadLeft(Convert.ToInt16(txttransform.nValue), '0') + strExpr2.Trim();
            else
                tblTransformEx.Text = strExpr1.Trim() + txtso_ctEx.nValue.ToString() + strExpr2.Trim();
        }
        #endregion

        #region Control Event Handlers
        private void btnma_cts_Click(object sender, RoutedEventArgs e)
        {
            // The picker is opened with the codes already entered, so it starts from the current
            // selection.
            oDanhSachMaCT = new DanhSachMaCT();
            oDanhSachMaCT.strVouchers = txtma_cts.Text;
            oDanhSachMaCT.Closed += new System.EventHandler(oDanhSachMaCT_Closed);
            oDanhSachMaCT.ShowDialog();
        }

        private void oDanhSachMaCT_Closed(object sender, EventArgs e)
        {
            // Copies the picker's result back whether or not it changed, then moves on to the unit
            // field.
            txtma_cts.Text = oDanhSachMaCT.strVouchers;
            txtMa_dvcs.Focus();
        }

        private void txtExpr2_LostFocus(object sender, RoutedEventArgs e)
        {
            GenTransform(this.txtExpr1.Text, txtExpr2.Text, this.txtAppendZero.Text, Convert.ToInt32(txtso_ct2.nValue));
        }

        private void txtso_ctEx_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank sample number is reset to 1 before the preview is rebuilt.
            if (string.IsNullOrEmpty(txtso_ctEx.Text.Trim()))
            {
                txtso_ctEx.Text = "1";
            }
            GenTransform(this.txtExpr1.Text, txtExpr2.Text, this.txtAppendZero.Text, Convert.ToInt32(txtso_ct2.nValue));
        }

        private void txtExpr1_LostFocus(object sender, RoutedEventArgs e)
        {
            GenTransform(this.txtExpr1.Text, txtExpr2.Text, this.txtAppendZero.Text, Convert.ToInt32(txtso_ct2.nValue));
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_dvcs when the language is "V", otherwise ten_dvcs2; an empty name when no
            // unit row is found.
            txtten_dvcs.Text = txtMa_dvcs.RowResult == null ? "" : txtMa_dvcs.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Enabled first so the padding flag stays editable when no series is chosen.
            txtAppendZero.IsEnabled = true;
            if (txtMa_qs.RowResult != null)
            {
                // The middle of transform, between the expr1-length start and the expr2-length
                // end, is passed through string.Format with 1; its length becomes the width, so a
                // middle of "0000" stays "0000" and gives 4.
                string transform =
                    string.Format(txtMa_qs.RowResult["transform"].ToString().Substring(txtMa_qs.RowResult["expr1"].ToString().Length,
                                                                                       txtMa_qs.RowResult["transform"].ToString().Length -
                                                                                       txtMa_qs.RowResult["expr1"].ToString().Length -
                                                                                       txtMa_qs.RowResult["expr2"].ToString().Length),1);
                txtma_cts.Text = txtMa_qs.RowResult["ma_cts"].ToString();
                txtso_ct1.Value = txtMa_qs.RowResult["so_ct1"];
                txtso_ct2.Value = txtMa_qs.RowResult["so_ct2"];
                txtExpr1.Text = txtMa_qs.RowResult["expr1"].ToString();
                txtExpr2.Text = txtMa_qs.RowResult["expr2"].ToString();
                txtAppendZero.Text = txtMa_qs.RowResult["append_zero"].ToString();
                // The series decides padding, so the flag cannot be changed while one is chosen.
                txtAppendZero.IsEnabled = false;
                txttransform.Value = transform.Length;
                GenTransform(this.txtExpr1.Text, txtExpr2.Text, this.txtAppendZero.Text, Convert.ToInt32(txtso_ct2.nValue));
            }

        }

        private void txtAppendZero_LostFocus(object sender, RoutedEventArgs e)
        {
            GenTransform(this.txtExpr1.Text, txtExpr2.Text, this.txtAppendZero.Text, Convert.ToInt32(txtso_ct2.nValue));
        }

        private void txtso_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The start number is copied into the sample field so the preview shows the first
            // number to be generated.
            txtso_ctEx.Value = txtso_ct1.Value;
            GenTransform(this.txtExpr1.Text, txtExpr2.Text, this.txtAppendZero.Text, Convert.ToInt32(txtso_ct2.nValue));
        }
        #endregion
    }
}
