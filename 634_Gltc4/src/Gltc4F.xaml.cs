/*
 * Dialog that edits one row, taken from row 0 of the DataContext table. The row is computed either
 * from the txtTk_no and txtTk_co fields (kind "1") or from the formula in txtCach_tinh (kind "0").
 * Loading records the original code, picks a kind when none is set, and enables only that kind's
 * fields. On OK the code is checked for duplicates, the other kind's fields are cleared and the
 * formula is validated; only then does ShowDialog return true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmDefine;
using SysLib;
using System.Data;
using System.Windows.Threading;

namespace Gltc4 {
    /// <summary>
    /// Interaction logic for Gltc4F.xaml
    /// </summary>
    public partial class Gltc4F : Form {
        /// <summary>
        /// The caller supplies this; when it returns true the code already exists and OK is
        /// cancelled.
        /// </summary>
        internal delegate bool ValidateCode(string ma_so);
        internal ValidateCode CodeIsExisted;
        #region Declarations
        bool bResult = false;
        ActionTask f;
        public ActionTask Mode {
            get { return f; }
            set { f = value; }
        }
        /// <summary>
        /// Keeps the code as loaded, so an edit that leaves the code unchanged skips the duplicate
        /// check.
        /// </summary>
        string OldCode = "";
        public string Kind { get; set; }
        #endregion

        #region Constructor, Load, InitForm

        public Gltc4F() {
            InitializeComponent();
        }
        private void FrmGltc4F_Loaded(object sender, RoutedEventArgs e) {
            DataRow dr = (this.DataContext as DataTable).Rows[0];
            OldCode = dr["ma_so"].ToString();
            if (txtKind.Text.Trim() == "") {
                if (txtCach_tinh.Text.Trim().Length==0) txtKind.Text = "1";//Tính theo mã khoản, lưu là 1
                else txtKind.Text = "0";// Tính theo công thức
            }
            // Called directly so the field states are right even when no TextChanged event fired.
            txtKind_TextChanged(null, null);
            txtStt.Focus();
        }
        private DataTable i;
        public DataTable ReportDataTemplate {
            get { return i; }
            set { i = value; }
        }
        #endregion

        #region Event

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            // Because && binds tighter than ||, the check runs for every Add, for an Edit only
            // when the code changed, and only when CodeIsExisted is set.
            if ((Mode == ActionTask.Add || Mode == ActionTask.Edit && OldCode != txtMa_so.Text)  && CodeIsExisted != null) {
                if (CodeIsExisted(txtMa_so.Text)) {
                    return;
                }
            }
            if (txtKind.Text == "0") {
                txtTk_no.Text = "";
                txtTk_co.Text = "";
            }
            else
            {
                txtCach_tinh.Text = "";
            }
            if (txtKind.Text=="0" && txtCach_tinh.Text.Trim() == "") {

                ExMessageBox.Show(2280, StartupBase.SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The formula is checked against a copy of ReportDataTemplate; false leaves the dialog
            // open.
            if (txtKind.Text == "0" && !Gltc4Loc.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true)) return;
            bResult = true;
            this.Close();
        }

        /// <summary>
        /// Hides the base method to return bResult, which is true only after a successful OK.
        /// </summary>
        public bool ShowDialog() {
            base.ShowDialog();
            return bResult;
        }
        #endregion
        protected override bool IsEnterToPassObject(object sender) {
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }
        /// <summary>
        /// Releasing Up anywhere in the form moves focus to txtTk_co.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e) {
            switch (e.Key)
            {
                case Key.Up:
                    txtTk_co.Focus();
                    e.Handled = true;
                    return;
            }
            base.OnKeyUp(e);
        }

        /// <summary>
        /// A kind other than "1" or "0" disables all three fields.
        /// </summary>
        private void txtKind_TextChanged(object sender, TextChangedEventArgs e) {
            txtTk_no.IsEnabled = txtKind.Text == "1";
            txtTk_no.IsReadOnly = txtKind.Text != "1";
            txtTk_co.IsEnabled = txtKind.Text == "1";
            txtCach_tinh.IsEnabled = txtKind.Text == "0";
        }
    }
}
