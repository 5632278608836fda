/*
 * Runs a modal dialog that edits one bound row, mainly its ma_so code, its kind and its account
 * fields. The kind value drives everything else. Kind "1" enables the account boxes and gives
 * cboDstk the default "PSNO". Kind "2" enables only the calculation text box. Any other kind
 * clears cboDstk and disables both groups. OK validates the code and the accounts, clears fields
 * that do not apply to the kind and sets the flag that ShowDialog returns. A helper dialog edits
 * the deduction account list in place.
 */
using DsTk = TT133gltctmTSCDTTT.DsTk;
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmDefine;
using System.Data;
using System.Windows.Threading;

namespace Gltctm99.Dialogs
{
    public partial class FrmGltctm6 : Form
    {
        #region Declare
        internal delegate bool ValidateCode(string ma_so);
        internal ValidateCode CodeIsExisted;
        private bool bResult = false;
        public ActionTask Mode { get; set; }
        public DataTable ReportDataTemplate { get; set; }
        #endregion

        public FrmGltctm6()
        {
            InitializeComponent();
        }

        private void FrmGltctm6_Loaded(object sender, RoutedEventArgs e)
        {
            // Trims the bound ma_so before Refresh runs, so the text box shows and later validates
            // a code without padding.
            var dr = DataContext as DataRowView;
            dr["ma_so"] = dr["ma_so"].ToString().Trim();
            Refresh();
            txtMa_so.Focus();

            // Read-only mode blocks opening the account-list dialog, because that dialog writes
            // straight into txtTk_giam_tru.
            btndstk.IsEnabled = !IsReadOnly;

            if (IsReadOnly)
            {
                grdMain.ButtonType = 1;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    grdMain.pnlButton.btnOk.Focus();
                }));
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (Models.Gltctm6.IsExitsma_so(txtMa_so.Text.Trim()))
            {
                ExMessageBox.Show(15002, "Mã số trống hoặc bị trùng, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // With kind "1", at least one of Tk_01, Tk_02, Tk_03, Tk_04 or Tk_06 must be filled.
            // Tk_05 and Tk_07 do not count, so if only Tk_05 is filled the entry is still
            // rejected.
            if (txtKind.Text.Trim() == "1" && txtTk_01.Text.Trim() == "" && txtTk_02.Text.Trim() == "" && txtTk_03.Text.Trim() == "" && txtTk_04.Text.Trim() == "" && txtTk_06.Text.Trim() == "")
            {
                ExMessageBox.Show(1231, "Vào các tài khoản", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }
            // Kind "2" keeps the calculation text. Any other kind empties it, so a value typed
            // earlier under kind "2" is not saved after switching to kind "1".
            txtCach_tinh.Text = txtKind.Text.Equals("2") ? txtCach_tinh.Text : "";
            bResult = true;
            Close();
        }

        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// Enables each control only for the kind it belongs to. A kind other than "1" or "2"
        /// leaves all of them disabled.
        /// </summary>
        private void Refresh()
        {
            cboDstk.IsEnabled = txtKind.Text == "1";
            txtTk_01.IsEnabled = txtKind.Text == "1";
            txtTk_02.IsEnabled = txtKind.Text == "1";
            txtTk_03.IsEnabled = txtKind.Text == "1";
            txtTk_04.IsEnabled = txtKind.Text == "1";
            txtTk_05.IsEnabled = txtKind.Text == "1";
            txtTk_06.IsEnabled = txtKind.Text == "1";
            txtTk_07.IsEnabled = txtKind.Text == "1";
            txtTk_du_01.IsEnabled = txtKind.Text == "1";
            txtTk_du_02.IsEnabled = txtKind.Text == "1";
            txtTk_du_03.IsEnabled = txtKind.Text == "1";
            txtTk_du_04.IsEnabled = txtKind.Text == "1";
            txtTk_du_05.IsEnabled = txtKind.Text == "1";
            txtTk_du_06.IsEnabled = txtKind.Text == "1";
            txtTk_du_07.IsEnabled = txtKind.Text == "1";
            txtCach_tinh.IsEnabled = txtKind.Text == "2";
        }

        private void btndstk_Click(object sender, RoutedEventArgs e)
        {
            // The current list goes in trimmed, and the dialog's strAccounts is copied back
            // however the dialog closed.
            var frm = new DsTk();
            frm.strAccounts = txtTk_giam_tru.Text.Trim();
            frm.ShowDialog();
            txtTk_giam_tru.Text = frm.strAccounts;
        }

        private void txtKind_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An empty kind becomes "1", so the switch below and Refresh never see an empty value.
            if (string.IsNullOrEmpty(txtKind.Text)) txtKind.Text = "1";
            switch (txtKind.Text)
            {
                case "1":
                    // Sets "PSNO" only when the combo is empty, so a value the user already picked
                    // is kept.
                    if (cboDstk.Value == null || cboDstk.Value.ToString() == "") cboDstk.Value = "PSNO";
                    break;

                default:
                    cboDstk.Value = "";
                    break;
            }
            Refresh();
        }
    }
}
