/*
 * Edits one row, passed in as a DataRowView DataContext, in a modal dialog whose enabled fields
 * follow the kind value. On load the code field is trimmed and fields are enabled for the current
 * kind. In read-only mode the account pickers are disabled and only OK is offered. OK checks the
 * code against Models.Gltctm3.IsExitsma_so, clears fields that don't belong to the kind, and
 * requires an account for kinds 1 and 2 or a formula for kind 3. Only then does it set the result
 * and close. Each picker button round-trips its text box through a DsTk dialog.
 */
using DsTk = TT133gltctmTSCDTTT.DsTk;
using System;
using System.Data;
using System.Windows;
using JalroTra;

namespace Gltctm99.Dialogs
{
    /// <summary>
    /// Interaction logic for FrmGltctm3.xaml
    /// </summary>
    public partial class FrmGltctm3 : JalroTra.Form
    {
        #region Constructor and Property
        public SmDefine.ActionTask Mode { get; set; }
        public DataTable ReportDataTemplate { get; set; }
        /// <summary>
        /// Stays false unless OK passes every check, so closing any other way makes ShowDialog
        /// return false.
        /// </summary>
        bool bResult = false;

        public FrmGltctm3()
        {
            InitializeComponent();
        }

        #endregion

        #region Event
        private void FrmGltctm3_Loaded(object sender, RoutedEventArgs e)
        {
            var drV = DataContext as DataRowView;
            // The trim is written back into the row, so the bound box and the saved value lose
            // their padding.
            drV["ma_so"] = drV["ma_so"].ToString().Trim();
            Refresh();
            txtMa_so.Focus();
            btndstk.IsEnabled = !IsReadOnly;
            btndstkdu.IsEnabled = !IsReadOnly;
            btndsTkgiamtru.IsEnabled = !IsReadOnly;

            if (IsReadOnly)
            {
                grdMain.ButtonType = JalroTra.ConfirmButtonType.Ok;
                // Background priority delays the focus until pending higher-priority work such as
                // layout is done.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdMain.pnlButton.btnOk.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A true result stops the save before anything is cleared.
            if (Models.Gltctm3.IsExitsma_so(txtMa_so.Text.Trim()))
            {
                ExMessageBox.Show(15002, "Mã số trống hoặc bị trùng, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Clearing runs before the required-field checks. For example, kind 3 with a leftover
            // account clears txtTk, then only the formula is checked.
            if (txtKind.Text != "1" && txtKind.Text != "2")
                txtTk.Text = "";
            if (txtKind.Text != "3")
                txtCach_tinh.Text = "";

            // A kind other than 1, 2 or 3 passes with neither field required.
            if ((txtKind.Text == "1" || txtKind.Text == "2") && txtTk.Text.Trim() == "")
            {
                ExMessageBox.Show(2215, "Chưa khai báo tài khoản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
                if (txtKind.Text == "3" && txtCach_tinh.Text.Trim() == "")
                {
                    ExMessageBox.Show(2220, "Chưa khai báo công thức!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

            bResult = true;
            Close();
        }
        #endregion

        #region Method

        /// <summary>
        /// Show dialog with wait parameter for close form after user select OK
        /// </summary>
        /// <returns></returns>
        public bool ShowDialog()
        {
            // Blocks until Close, then reports the flag that only a passing OK sets.
            base.ShowDialog();
            return bResult;
        }

        private void Refresh()
        {
            // Kind 1 enables all four account fields, kind 2 all but txtdau_cuoi, and kind 3 only
            // the formula; any other value disables all five.
            txtno_co.IsEnabled = txtKind.Text == "1" || txtKind.Text == "2";
            txtdau_cuoi.IsEnabled = txtKind.Text == "1";
            txtcach_sd.IsEnabled = txtKind.Text == "1" || txtKind.Text == "2";
            txtkhong_am.IsEnabled = txtKind.Text == "1" || txtKind.Text == "2";
            txtCach_tinh.IsEnabled = txtKind.Text == "3";
        }

        #endregion

        #region Button

        private void btndstk_Click(object sender, RoutedEventArgs e)
        {
            // The picker starts from the trimmed text, and strAccounts is copied back after it
            // closes.
            var frmDsTk = new DsTk();
            frmDsTk.strAccounts = txtTk.Text.Trim();
            frmDsTk.ShowDialog();
            txtTk.Text = frmDsTk.strAccounts;
        }

        private void btndstkdu_Click(object sender, RoutedEventArgs e)
        {
            var frmDsTkdu = new DsTk();
            frmDsTkdu.strAccounts = txtTkdu.Text.Trim();
            frmDsTkdu.ShowDialog();
            txtTkdu.Text = frmDsTkdu.strAccounts;
        }

        private void btndsTkgiamtru_Click(object sender, RoutedEventArgs e)
        {
            DsTk frmDsTkgiamtru = new DsTk();
            frmDsTkgiamtru.strAccounts = txtTkgiamtru.Text.Trim();
            frmDsTkgiamtru.ShowDialog();
            txtTkgiamtru.Text = frmDsTkgiamtru.strAccounts;
        }


        #endregion

        private void txtKind_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The fields are enabled again on every change, but leftover text is only cleared on
            // OK.
            Refresh();
        }


    }
}
