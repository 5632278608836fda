using System.Data;
using System.Windows;
using System.Windows.Data;
using JalroTra;
using SmDefine;

namespace TrialBalance
{
    /// <summary>
    /// Edit window of one template line (FilterWindow.EditMau), after the family's GltcbF
    /// (075_Gltcb) with this report's kinds: 1 balance of the account, 2 arising of the account,
    /// 3 formula of other lines, 4 typed in, 5 no arising (FilterWindow sets the kinds allowed in
    /// txtKind.InputMask and their caption in lblCach_tinh2). It edits the one-row copy given as
    /// DataContext; ShowDialog is true only after OK passed the checks. IsReadOnly shows the line
    /// without editing.
    /// </summary>
    public partial class GltcbdvF
    {
        /// <summary>True when the code is already taken; the caller shows the message.</summary>
        internal delegate bool ValidateCode(string ma_so);

        internal ValidateCode CodeIsExisted;
        private bool bResult = false;
        private string OldCode = "";

        public GltcbdvF(ActionTask mode)
        {
            InitializeComponent();
            Mode = mode;
        }

        public ActionTask Mode { get; set; }

        /// <summary>The template's codes, against which a formula is checked.</summary>
        public DataTable ReportDataTemplate { get; set; }

        /// <summary>Shows the line without letting it change (the family's view).</summary>
        public bool IsReadOnly { get; set; }

        private void FrmGltcbdvF_Loaded(object sender, RoutedEventArgs e)
        {
            DataRow row = (DataContext as DataTable).Rows[0];
            OldCode = row["ma_so"].ToString();
            grdLayout.IsEnabled = !IsReadOnly;
            Refresh();
            txtStt.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly)
            {
                Close();
                return;
            }

            // The unused field is cleared: only kinds 1 and 2 keep an account, only kind 3 a formula.
            if (txtKind.Text != "1" && txtKind.Text != "2")
                txtTk.Text = "";
            if (txtKind.Text != "3")
                txtCach_tinh.Text = "";

            if ((Mode == ActionTask.Add || Mode == ActionTask.Copy || Mode == ActionTask.Edit && OldCode != txtMa_so.Text)
                && CodeIsExisted != null && CodeIsExisted(txtMa_so.Text))
                return;

            if ((txtKind.Text == "1" || txtKind.Text == "2") && (txtTk.Text.Trim() == "" || !txtTk.CheckLostFocus()))
            {
                ExMessageBox.Show(2215, StartupBase.SysObj, "Chưa khai báo tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (txtKind.Text == "3" && txtNgoai_Bang.Text == "0" && txtCach_tinh.Text.Trim() == "")
            {
                ExMessageBox.Show(2220, StartupBase.SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (txtKind.Text == "3" && ReportDataTemplate != null && !FilterWindow.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
                return;

            bResult = true;
            Close();
        }

        /// <summary>True only when OK passed every check.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox t = sender as AutoCompleteTextBox;
            lblTen_tk.Text = t.RowResult == null ? "" : t.RowResult["ten_tk"].ToString();
        }

        /// <summary>The account is editable for kinds 1 and 2, the formula for kind 3 in the balance.</summary>
        void Refresh()
        {
            if (txtTk == null || txtDorsarel_no == null || txtCach_tinh == null || txtNgoai_Bang == null)
                return;
            bool account = txtKind.Text == "1" || txtKind.Text == "2";
            txtTk.IsEnabled = account;
            txtDorsarel_no.IsEnabled = account && txtNgoai_Bang.Text == "0";
            txtCach_tinh.IsEnabled = txtKind.Text == "3" && txtNgoai_Bang.Text == "0";
        }

        private void txtNgoai_Bang_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Refresh();
        }

        private void txtKind_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Refresh();
        }
    }
}
