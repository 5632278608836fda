/*
 * Edit dialog for one report row, bound as a DataRowView through DataContext. On load it trims
 * ma_so, enables inputs by the kind value, and in read-only mode shows only an OK button. Changing
 * kind resets the cboDstk default and calls Refresh again, which enables the account fields for
 * kind "1" and txtCach_tinh for kind "2". OK checks the code and the accounts, sets bResult and
 * closes, and the ShowDialog method here returns that flag to the caller.
 */
using DsTk = TT133gltctmTSCDTTT.DsTk;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Gltctm99.Models;
using Infragistics.Windows.Controls;
using JalroTra;
using SmDefine;
using LorlaNor;

namespace Gltctm99.Dialogs
{
    /// <summary>
    /// Interaction logic for FrmGltctm5.xaml
    /// </summary>
    public partial class FrmGltctm5
    {
        internal delegate bool ValidateCode(string ma_so);
        internal ValidateCode CodeIsExisted;
        public FrmGltctm5()
        {
            InitializeComponent();
        }

        public ActionTask Mode { get { return _mode; } set { _mode = value; } }
        public DataTable ReportDataTemplate { get { return _reportDataTemplate; } set { _reportDataTemplate = value; } }

        private ActionTask _mode;
        private DataTable _reportDataTemplate;
        private bool bResult = false;
        private void FrmGltctm5_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects DataContext to be a DataRowView. Trimming ma_so here means the duplicate
            // check on OK compares the same trimmed text the user sees.
            var row = DataContext as DataRowView;
            row["ma_so"] = row["ma_so"].ToString().Trim();
            
            Refresh();
            txtMa_so.Focus();
            btndstk.IsEnabled = IsReadOnly == false;
            if (IsReadOnly){
                grdMain.ButtonType =JalroTra.ConfirmButtonType.Ok;
                // Background priority defers the focus call until pending layout and rendering
                // have run, so the OK button can take focus.
                Dispatcher.BeginInvoke(new Action(() => { grdMain.pnlButton.btnOk.Focus(); }),System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {            
            // Read-only dialogs skip every check and still close with a true result.
            if (!IsReadOnly)
            {
                if (Gltctm5.IsExitsma_so(txtMa_so.Text.Trim()))
                {
                    ExMessageBox.Show(15002, "Mã số trống hoặc bị trùng, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Kind "1" needs at least one of txtTk_01 to txtTk_04 or txtTk_06 filled.
                if (txtKind.Text.Trim() == "1" && txtTk_01.Text.Trim() == "" && txtTk_02.Text.Trim() == "" &&
                    txtTk_03.Text.Trim() == "" && txtTk_04.Text.Trim() == "" && txtTk_06.Text.Trim() == "")
                {
                    ExMessageBox.Show(1231, "Vào các tài khoản", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    return;
                }
                // Calculation text is kept only for kind "2". For any other kind it is cleared
                // before the row goes back to the caller.
                txtCach_tinh.Text = txtKind.Text.Equals("2") ? txtCach_tinh.Text : "";
            }
            bResult = true;
            this.Close();
        }
        /// <summary>
        /// Hides the base ShowDialog. bResult becomes true only on the OK path, so closing the
        /// window any other way returns false.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        private void Refresh()
        {
            // Any kind other than "1" or "2" disables all of these inputs.
            cboDstk.IsEnabled = txtKind.Text == "1";
            txtTk_01.IsEnabled = txtKind.Text == "1";
            txtTk_02.IsEnabled = txtKind.Text == "1";
            txtTk_03.IsEnabled = txtKind.Text == "1";
            txtTk_04.IsEnabled = txtKind.Text == "1";
            txtTk_05.IsEnabled = txtKind.Text == "1";
            txtTk_06.IsEnabled = txtKind.Text == "1";

            txtTk_du_01.IsEnabled = txtKind.Text == "1";
            txtTk_du_02.IsEnabled = txtKind.Text == "1";
            txtTk_du_03.IsEnabled = txtKind.Text == "1";
            txtTk_du_04.IsEnabled = txtKind.Text == "1";
            txtTk_du_05.IsEnabled = txtKind.Text == "1";
            txtTk_du_06.IsEnabled = txtKind.Text == "1";

            txtCach_tinh.IsEnabled = txtKind.Text == "2";
        }      

        private void btndstk_Click(object sender, RoutedEventArgs e)
        {
            DsTk frmtk = new DsTk();
            frmtk.strAccounts = txtTk_giam_tru.Text.Trim();
            frmtk.ShowDialog();
            // The account list is copied back with no check of how DsTk was closed.
            txtTk_giam_tru.Text = frmtk.strAccounts;
        }

        private void txtKind_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An empty kind falls back to "1". Kind "1" then gets "PSNO" as its default list when
            // none is chosen, and every other kind clears the list.
            if (string.IsNullOrEmpty(txtKind.Text)) txtKind.Text = "1";
            switch (txtKind.Text)
            {
                case "1":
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
