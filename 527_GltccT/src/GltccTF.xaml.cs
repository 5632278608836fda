/*
 * A dialog that edits the first row of the DataTable given as its DataContext. Kind "1" enables
 * txtTk_no and txtTk_co, and enables txtGiam_tru only while one of those two is empty. Kind "2"
 * enables only txtCach_tinh. On load, a blank Kind is inferred from which fields hold values. OK
 * checks the order number, the code's uniqueness through CodeIsExisted, and the formula for kind
 * 2. It also clears the fields that do not apply to the kind. Callers set Mode, CodeIsExisted and
 * ReportDataTemplate, then read the outcome from ShowDialog.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Infragistics.Windows.Editors;

namespace GltccT
{
    public partial class GltccTF
    {
        /// <summary>
        /// The checker receives the new code. A true result stops OK and leaves the dialog open.
        /// </summary>
        internal delegate bool ValidateCode(string ma_so);
        /// <summary>
        /// Stays false unless every OK check passes, so closing the window any other way reports
        /// false.
        /// </summary>
        private bool bResult = false;
        internal ValidateCode CodeIsExisted;
        /// <summary>
        /// The code captured on load, used so that an edit which keeps its code skips the duplicate
        /// check.
        /// </summary>
        private string OldCode = "";
        private ActionTask _mode;
        private string _kind;
        private DataTable _reportDataTemplate;
        public GltccTF()
        {
            InitializeComponent();
        }
        public ActionTask Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        public string Kind //loai bao cao nao
        {
            get { return _kind; }
            set { _kind = value; }
        }

        private void FrmGltccTF_Loaded(object sender, RoutedEventArgs e)
        {
            // Requires a DataContext that is a DataTable with at least one row.
            DataRow dr = (DataContext as DataTable).Rows[0];
            OldCode = dr["ma_so"].ToString();
            if (txtKind.Text.Trim() == "")
            {
                if (txtCach_tinh.Text.Trim().Length == 0) //Dorsarel thuc
                {
                    if (txtTk_no.Text.Length == 0 && txtTk_co.Text.Length == 0)
                        txtKind.Text = "3"; //Bao cao tong hop - kind=3
                    else txtKind.Text = "1"; //Bao cao chi tieu - kind=1
                }
                else txtKind.Text = "2";//Bao cao chi so - kind=2
            }
            // Called directly with null arguments, which the handler ignores. This applies the
            // enable rules for the loaded or inferred Kind.
            txtKind_TextChanged(null, null);
            // Runs after Kind is settled, because txtGiam_tru depends on both Kind and the two
            // account fields.
            txtTk_no_ValueChanged();
            txtTk_co_ValueChanged();
            
            txtStt.Focus();
        }
        public DataTable ReportDataTemplate
        {
            get { return _reportDataTemplate; }
            set { _reportDataTemplate = value; }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A value of "0" or a blank value counts as missing.
            if (txtStt.Text=="0" || txtStt.Text.Trim()=="")
            {
                ExMessageBox.Show(9280, StartupBase.SysObj, "Chưa vào số thứ tự!", "",MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The duplicate check runs only when adding, copying, or when an edit changes the code,
            // and only if a checker is set.
            if ((Mode == ActionTask.Add || Mode == ActionTask.Copy ||
                 (Mode == ActionTask.Edit && OldCode != txtMa_so.Text)) && CodeIsExisted != null)
            {
                if (CodeIsExisted(txtMa_so.Text))
                    return;
            }

            // Kind 2 clears both account fields. Kind 3 also clears the formula. Any other kind,
            // including 1, clears only the formula.
            if (txtKind.Text == "2" || txtKind.Text == "3")
            {
                txtTk_no.Text = "";
                txtTk_co.Text = "";
                if (txtKind.Text == "3") txtCach_tinh.Text = "";

            }
            else txtCach_tinh.Text = "";
            if (txtKind.Text == "2" && txtCach_tinh.Text.Trim() == "")
            {
                ExMessageBox.Show(2280, StartupBase.SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Kind 2 validates the formula against a copy of ReportDataTemplate, so
            // ReportDataTemplate must be set before OK.
            if ((txtKind.Text == "2") && !GltccTLoc.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
                return;

            bResult = true;
            Close();
        }
        /// <summary>
        /// Hides the window's ShowDialog and returns bResult instead of the window's own dialog
        /// result.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void txtTk_co_ValueChanged()
        {
            // For example, with Kind "1", txtTk_no "111" and an empty txtTk_co, it is enabled.
            // Filling both fields disables it.
            txtGiam_tru.IsEnabled = txtKind.Text == "1" && (txtTk_no.Text == "" || txtTk_co.Text == "");
        }

        private void txtTk_no_ValueChanged()
        {
            txtGiam_tru.IsEnabled = txtKind.Text == "1" && (txtTk_no.Text == "" || txtTk_co.Text == "");
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Lets Enter move focus onward from CustomTextBox fields.
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Releasing Up anywhere in the form sends focus to txtTk_co.
                case Key.Up:
                    txtTk_co.Focus();
                    e.Handled = true;
                    return;
            }
            base.OnKeyUp(e);
        }

        private void txtKind_TextChanged(object sender, TextChangedEventArgs e)
        {
            txtTk_no.IsEnabled = txtKind.Text == "1";
            txtTk_co.IsEnabled = txtKind.Text == "1";
            txtGiam_tru.IsEnabled = txtKind.Text == "1" && (txtTk_no.Text == "" || txtTk_co.Text == "");
            txtCach_tinh.IsEnabled = txtKind.Text == "2";
        }
    }
}
