/*
 * Code-behind of the item dialog. On load it trims the bound ma_so and enables either the account
 * fields or the calculation field according to kind. Changing kind resets the list choice and
 * reruns that enabling. OK runs the save checks only when the form is editable, then sets the flag
 * that ShowDialog returns, so callers see true only after OK has passed. A button opens an account
 * picker that writes its selection back into a text box.
 */
using System.Data;
using Infragistics.Windows.Editors;
using JalroTra;
using System;
using System.Windows;
using System.Windows.Controls;
using SmDefine;
using MessageBox = System.Windows.MessageBox;

namespace TT133gltctmTSCDTTT
{
    public partial class Qd15gltctm04F : global::JalroTra.Form
    {
        /// <summary>
        /// Stays false unless OK passes its checks; closing any other way makes ShowDialog report
        /// false.
        /// </summary>
        private bool bResult = false;
        internal delegate bool ValidateCode(string ma_so);
        private DataTable _reportTemplate = null;
        private string OldCode = "";
       public Qd15gltctm04F()
        {
            InitializeComponent();
        }
        private ActionTask _mode;
        public ActionTask Mode { get { return _mode; } set { _mode = value; } }
        private DataTable _reportDataTemplate;
        public DataTable ReportDataTemplate
        {
            get
            {
                return _reportDataTemplate;
            }
            set
            {
                _reportDataTemplate = value;
            }
        }
        private void FrmQd15gltctm04F_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // DataContext must be a DataRowView, which StartUp sets to the one-row copy. The
            // trimmed ma_so is written back into it before Refresh sets the field states.
            var row = DataContext as DataRowView;
            row["ma_so"] = row["ma_so"].ToString().Trim();
            OldCode = row["ma_so"].ToString();
            Refresh();
            txtMa_so.Focus();
            btndstk.IsEnabled = !IsReadOnly;
        }
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsReadOnly)
            {
                // The duplicate test relies on the static source, mode and row that StartUp stored
                // before opening this dialog.
                if (StartUp.IsExitsma_so(txtMa_so.Text.Trim()))
                {
                    ExMessageBox.Show(15002, global::TT133gltctmTSCDTTT.StartUp.SysObj, "Mã số trống hoặc bị trùng, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // For kind 1, at least one of account boxes 01, 02, 03, 04 or 06 must be filled;
                // box 05 is not checked.
                if (txtKind.Text.Trim() == "1" && txtTk_01.Text.Trim() == "" && txtTk_02.Text.Trim() == "" && txtTk_03.Text.Trim() == "" && txtTk_04.Text.Trim() == "" && txtTk_06.Text.Trim() == "")
                {

                    ExMessageBox.Show(1231, StartUp.SysObj, "Vào các tài khoản", "", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);

                    return;
                }
                // The calculation text is kept only for kind 2 and cleared otherwise, matching
                // Refresh, which enables that box only then.
                txtCach_tinh.Text = txtKind.Text.Equals("2") ? txtCach_tinh.Text : "";
            }
            bResult = true;
            Close();
        }
        /// <summary>
        /// Hides the base ShowDialog with a bool result; the base call is modal, so bResult is read
        /// after the dialog closes.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
       
            return bResult;
        }
        /// <summary>
        /// Treats Enter in any CustomTextBox as a pass-on key and defers to the base rule for other
        /// senders.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }
        /// <summary>
        /// Kind 1 enables the account list and all twelve account boxes, kind 2 enables only the
        /// calculation box, and any other text disables them all.
        /// </summary>
        private void Refresh()
        {
            cboDstk.IsEnabled = (txtKind.Text == "1");
            txtTk_01.IsEnabled = (txtKind.Text == "1");
            txtTk_02.IsEnabled = (txtKind.Text == "1");
            txtTk_03.IsEnabled = (txtKind.Text == "1");
            txtTk_04.IsEnabled = (txtKind.Text == "1");
            txtTk_05.IsEnabled = (txtKind.Text == "1");
            txtTk_06.IsEnabled = (txtKind.Text == "1");
            txtTk_du_01.IsEnabled = (txtKind.Text == "1");
            txtTk_du_02.IsEnabled = (txtKind.Text == "1");
            txtTk_du_03.IsEnabled = (txtKind.Text == "1");
            txtTk_du_04.IsEnabled = (txtKind.Text == "1");
            txtTk_du_05.IsEnabled = (txtKind.Text == "1");
            txtTk_du_06.IsEnabled = (txtKind.Text == "1");
            txtCach_tinh.IsEnabled = (txtKind.Text == "2");
        }
        private void txtNgoai_Bang_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Refresh();
        }
        private void txtKind_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Switching to kind 1 fills an empty list choice with PSNO but keeps an existing one;
            // any other kind clears it.
            switch (txtKind.Text)
            {
                case "1":
                    if (!(cboDstk.Value != null && cboDstk.Value.ToString() != "")) cboDstk.Value = "PSNO";
                    break;
                default:
                    cboDstk.Value = "";
                    break;
            }
            Refresh();
        }

        /// <summary>
        /// The picker starts with the box's trimmed text, and its strAccounts is written back
        /// whenever it closes, however it was closed.
        /// </summary>
        private void btndstk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DsTk oDsTk_no = new DsTk();
            oDsTk_no.strAccounts = txtTk_giam_tru.Text.Trim();
            oDsTk_no.Closed += (s, ss) =>
            {
                txtTk_giam_tru.Text = oDsTk_no.strAccounts;
            };
            oDsTk_no.ShowDialog();
        }
    }
}
