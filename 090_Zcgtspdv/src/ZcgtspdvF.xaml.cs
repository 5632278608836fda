using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmDefine;
using SmReport;

namespace Zcgtspdv
{
    /// <summary>
    /// Edits one line of the report template (a row of dmmaubcct) for ZcgtspdvLoc's template
    /// manager: order, code, caption, print and bold flags, and the amount either by account (kind
    /// 1: tk_no, tk_co) or by formula over other codes (kind 2: cach_tinh). DataContext is a
    /// one-row copy of the line; ShowDialog returns true only after OK passed its checks.
    /// </summary>
    public partial class ZcgtspdvF : FormFilter
    {
        private bool bResult = false;
        private string OldCode = "";

        public ActionTask Mode { get; set; }

        public DataTable ReportDataTemplate { get; set; }

        internal delegate bool ValidateCode(string ma_so);

        internal ValidateCode CodeIsExisted;

        public ZcgtspdvF()
        {
            InitializeComponent();
        }

        private void FrmZcgtspdvF_Loaded(object sender, RoutedEventArgs e)
        {
            DataRow dr = (DataContext as DataTable).Rows[0];
            OldCode = dr["ma_so"].ToString();
            // A blank flag takes the first value of its mask.
            if (txtIn_ck.Text.Trim().Length == 0) txtIn_ck.Text = txtIn_ck.InputMask.Substring(0, 1);
            if (txtBold.Text.Trim().Length == 0) txtBold.Text = txtBold.InputMask.Substring(0, 1);
            if (txtKind.Text.Trim().Length == 0) txtKind.Text = txtKind.InputMask.Substring(0, 1);
            txtKind_TextChanged(null, null);
            txtStt.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A new line, or a line whose code changed, must not take a code the template has.
            if (Mode == ActionTask.Add || (Mode == ActionTask.Edit && OldCode != txtMa_so.Text))
            {
                if (CodeIsExisted != null && CodeIsExisted(txtMa_so.Text))
                    return;
            }
            // Only one source of the amount is kept.
            if (txtKind.Text == "2")
            {
                txtTk_no.Text = "";
                txtTk_co.Text = "";
            }
            else txtCach_tinh.Text = "";
            if ((txtStt.Value is DBNull) || (txtStt.Value == null) || (txtStt.Value.ToString() == "0"))
            {
                ExMessageBox.Show(2345, StartupBase.SysObj, "Chưa nhập số thứ tự!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtStt.Focus();
                return;
            }
            if (txtKind.Text == "2" && txtCach_tinh.Text.Trim() == "")
            {
                ExMessageBox.Show(2350, StartupBase.SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCach_tinh.Focus();
                return;
            }
            // The formula is checked on a copy, so the template rows are not changed.
            if (txtKind.Text == "2" && !ZcgtspdvLoc.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
                return;
            bResult = true;
            Close();
        }

        /// <summary>Returns true only when OK passed every check and closed the window.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txtKind_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Kind 2 computes by formula; any other kind by account.
            txtTk_no.IsEnabled = txtKind.Text != "2";
            txtTk_co.IsEnabled = txtKind.Text != "2";
            txtCach_tinh.IsEnabled = txtKind.Text == "2";
        }
    }
}
