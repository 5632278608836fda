using System.Data;
using System.Windows;
using JalroTra;
using SmDefine;
using CustomTextBox = Gltca99T.CustomTextBox;

namespace Gltcb99T
{
    /// <summary>
    /// Edit window of one line of a Gltcb99 template (Gltcb99TLoc.EditMau), after the family's
    /// GltcbF (075_Gltcb). It edits row 0 of the DataContext table; the caller copies the row back
    /// when ShowDialog returns true.
    /// </summary>
    public partial class Gltcb99TF : Form
    {
        /// <summary>
        /// Returns true when the code is already taken (the delegate shows the message).
        /// </summary>
        internal delegate bool ValidateCode(string ma_so);

        internal ValidateCode CodeIsExisted;
        bool bResult = false;
        private ActionTask _mode;
        DataTable _reportDataTemplate;

        /// <summary>
        /// Code as loaded. An edit that keeps the same code skips the duplicate check.
        /// </summary>
        private string OldCode = "";

        public Gltcb99TF(ActionTask mode)
        {
            InitializeComponent();
            _mode = mode;
        }

        public ActionTask Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public DataTable ReportDataTemplate
        {
            get { return _reportDataTemplate; }
            set { _reportDataTemplate = value; }
        }

        private void FrmGltcb99TF_Loaded(object sender, RoutedEventArgs e)
        {
            DataRow row = (DataContext as DataTable).Rows[0];
            OldCode = row["ma_so"].ToString();
            // An empty kind takes the first one the mask allows.
            if (txtKind.Text.Trim() == "")
                txtKind.Text = txtKind.InputMask.Substring(0, 1);
            // View mode shows the line without letting it change.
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

            // Kinds 1 and 2 are read from an account, kind 3 from a formula; the unused field is
            // cleared so a line never keeps both.
            if (txtKind.Text != "1" && txtKind.Text != "2")
                txtTk.Text = "";
            if (txtKind.Text != "3")
                txtCach_tinh.Text = "";

            if ((Mode == ActionTask.Add || Mode == ActionTask.Copy || Mode == ActionTask.Edit && OldCode != txtMa_so.Text)
                && CodeIsExisted != null)
            {
                if (CodeIsExisted(txtMa_so.Text))
                    return;
            }

            if ((txtKind.Text == "1" || txtKind.Text == "2") && (txtTk.Text.Trim() == "" || !txtTk.CheckLostFocus()))
            {
                ExMessageBox.Show(2215, StartupBase.SysObj,
                                             "Chưa khai báo tài khoản!", "",
                                             MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The formula is checked against a copy, so ReportDataTemplate is left as it is.
            if (txtKind.Text == "3" && ReportDataTemplate != null && !Gltcb99TLoc.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
                return;

            bResult = true;
            Close();
        }

        /// <summary>
        /// True only when OK passed every check.
        /// </summary>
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

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox t = sender as AutoCompleteTextBox;
            lblTen_tk.Text = t.RowResult == null ? "" : t.RowResult["ten_tk"].ToString();
        }

        void Refresh()
        {
            txtTk.IsEnabled = txtKind.Text == "1" || txtKind.Text == "2";
            txtDorsarel_no.IsEnabled = txtKind.Text == "1";
            txtCach_tinh.IsEnabled = txtKind.Text == "3";
        }

        private void txtKind_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Refresh();
        }
    }
}
