/*
 * Dialog that asks for a document book code and a document number. On load, the number length is
 * capped to the database field size and the book lookup is filtered. Leaving the book box
 * generates the next number for that book. On OK, both fields must be non-empty. A possible
 * duplicate is then handled according to the book's chkso_ct setting before DialogResult is set to
 * true.
 */
using System;
using System.Windows;
using System.Data;
using System.Windows.Input;
using DalnoLio;
using LorlaNor;
using SmVcLib4;

namespace Ingiaxlcl
{
    public partial class FrmTaoCL : Form        
    {
        public FrmTaoCL()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtso_ct_px.MaxLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            // The filter keeps books whose ma_cts contains PXD, whose status is 1 and whose
            // ngay_qs1 is on or before Ngay_ct1 as yyyyMMdd. A book must also be unassigned in
            // dmuserqs or assigned to the current user id.
            txtMa_qs_px.Filter = @"ma_cts like '%PXD%' and status=1 
                                        AND ngay_qs1 <= '" + $"{StartUp.Ngay_ct1:yyyyMMdd}" + @"'
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqs.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = " + StartUp.M_User_Id + "))" + ")";

            txtMa_qs_px.IsFocus = true;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMa_qs_px.Text.Trim()))
            {
                ExMessageBox.Show(597, "Chưa vào mã quyển sổ phiếu xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_qs_px.IsFocus = true;
                return;
            }
            if (string.IsNullOrEmpty(txtso_ct_px.Text.Trim()))
            {
                ExMessageBox.Show(598, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtso_ct_px.Focus();
                return;
            }

            var frmTrans = new FormTrans();
            // The number is left-padded with spaces to MaxLength before checking. For example,
            // with MaxLength 12, "15" becomes ten spaces followed by "15".
            if (frmTrans.CheckValidSoct(StartupBase.SysObj, txtMa_qs_px.Text, txtso_ct_px.Text.Trim().PadLeft(txtso_ct_px.MaxLength, ' '), "ABC123"))
            {
                // A chkso_ct of "1" asks the user, defaulting to No. A value of "2" always blocks.
                // Any other value accepts the duplicate.
                if (txtMa_qs_px.RowResult["chkso_ct"].ToString().Equals("1"))
                {
                    if (ExMessageBox.Show(6299, "Số chứng từ đã tồn tại. Số cuối cùng là: [" + frmTrans.GetLastSoct(StartupBase.SysObj, txtMa_qs_px.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        txtso_ct_px.SelectAll();
                        txtso_ct_px.Focus();
                        return;
                    }
                }
                else if (txtMa_qs_px.RowResult["chkso_ct"].ToString().Equals("2"))
                {
                    ExMessageBox.Show(6294, "Số chứng từ đã tồn tại. Số cuối cùng là: [" + frmTrans.GetLastSoct(StartupBase.SysObj, txtMa_qs_px.Text).Trim() + "]", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtso_ct_px.SelectAll();
                    txtso_ct_px.Focus();
                    return;
                }
            }
            IsCancel = false;
            DialogResult = true;
        }

        private void txtMa_qs_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Regeneration is skipped when focus moves to OK, so clicking OK does not overwrite
            // the number the user typed.
            if (e.NewFocus != GrdOkCancel.pnlButton.btnOk)
                txtso_ct_px.Text = GetNewSoct(txtMa_qs_px.Text);
        }

        /// <summary>
        /// Column 0 of the first row is the format string and column 1 is the numeric seed. For
        /// example, a format of "PX{0:00000}" with 42 gives "PX00042". Returns an empty string when
        /// there are no rows or the seed is null.
        /// </summary>
        public string GetNewSoct(string ma_qs)
        {
            var dt = LorlaNor.SysFunc.GetNewSoct(ma_qs);
            if (dt.Rows.Count > 0)
            {
                DataRow r = dt.Rows[0];
                if (r[1] != null && r[1] != DBNull.Value)
                {
                    string strSoct = r[1].ToString();
                    return string.Format(r[0].ToString(), Convert.ToDouble(strSoct));
                }
            }
            return "";
        }
    }
}
