/*
 * Edits one record that arrives as a DataRowView in DataContext. On load it trims the ma_so column
 * and enables inputs according to txtKind: "1" opens the account boxes and the cboDstk picker, and
 * "2" opens txtCach_tinh. In read-only mode only an OK button is left. Changing txtKind sets a
 * picker default and reruns the enabling. OK checks the code and accounts, and ShowDialog returns
 * true only when the form closed through that successful path.
 */
using DsTk = TT133gltctmTSCDTTT.DsTk;
using System;
using System.Data;
using System.Windows;
using Gltctm99.Models;
using JalroTra;

namespace Gltctm99.Dialogs
{
    /// <summary>
    /// Interaction logic for FrmGltctm7.xaml
    /// </summary>
    public partial class FrmGltctm7
    {
        #region - Fields -
        private SmDefine.ActionTask _mode;
        internal ValidateCode CodeIsExisted;
        /// <summary>
        /// Set to true only after the checks in ConfirmGridView_OnOk pass, so closing the window
        /// any other way makes ShowDialog return false.
        /// </summary>
        private bool bResult = false;
        #endregion

        #region - Properties -

        public SmDefine.ActionTask Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        private DataTable _reportDataTemplate;

        public DataTable ReportDataTemplate
        {
            get { return _reportDataTemplate; }
            set { _reportDataTemplate = value; }
        }

        #endregion

        #region - Constructor -

        public FrmGltctm7()
        {
            InitializeComponent();
        }

        #endregion

        #region - Form Events -

        #region - Form Loaded -

        private void FrmGltctm7_Loaded(object sender, RoutedEventArgs e)
        {
            var rowView = DataContext as DataRowView;
            // Writes the trimmed value back into the row, so the bound editor and later readers of
            // the row see it without surrounding spaces.
            rowView["ma_so"] = rowView["ma_so"].ToString().Trim();
            Refresh();
            txtMa_so.Focus();
            btndstk.IsEnabled = !IsReadOnly;
            if (IsReadOnly)
            {
                grdMain.ButtonType = JalroTra.ConfirmButtonType.Ok;

                // Queued at Background priority so it runs after layout and after the earlier
                // txtMa_so.Focus call, which leaves OK as the focused control.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdMain.pnlButton.btnOk.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        #endregion

        #region - Process -

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            // The code is trimmed before the check, and a true result blocks closing with message
            // 15002.
            if (Gltctm7.IsExitsma_so(txtMa_so.Text.Trim()))
                ExMessageBox.Show(15002, "Mã số trống hoặc bị trùng, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else if (txtKind.Text.Trim() == "1" && txtTk_01.Text.Trim() == "" && txtTk_02.Text.Trim() == "" &&
                     txtTk_03.Text.Trim() == "" && txtTk_04.Text.Trim() == "" && txtTk_06.Text.Trim() == "")
            {
                // Kind "1" needs at least one of Tk_01 to Tk_04 or Tk_06. Tk_05 is not part of
                // this check.
                JalroTra.ExMessageBox.Show(1231, "Vào các tài khoản",MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
                
            else
            {
                // Any kind other than "2" clears the calculation text. For example, kind "1" with
                // leftover text "A+B" ends up as "".
                txtCach_tinh.Text = txtKind.Text.Equals("2") ? txtCach_tinh.Text : "";
                bResult = true;
                Close();
            }
        }
        #endregion
        #endregion

        #region - Procedures -

        /// <summary>
        /// Hides Window.ShowDialog and returns a plain bool taken from bResult instead of bool?.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void Refresh()
        {
            // Every flag here comes from txtKind. A value other than "1" or "2" disables all of
            // these inputs.
            cboDstk.IsEnabled = txtKind.Text == "1";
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






        internal delegate bool ValidateCode(string ma_so);

        #endregion

      

        private void btndstk_Click(object sender, RoutedEventArgs e)
        {
            DsTk obj = new DsTk();
            obj.strAccounts = txtTk_giam_tru.Text.Trim();
            obj.ShowDialog();
            // Whatever strAccounts holds after the modal closes is copied back, whether or not it
            // was changed.
            txtTk_giam_tru.Text = obj.strAccounts;
        }


        private void txtKind_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (string.IsNullOrEmpty(this.txtKind.Text)) this.txtKind.Text = "1";
            switch (txtKind.Text)
            {
                case "1":
                    // Under kind "1", an existing non-empty picker value is kept and only an empty
                    // one gets "PSNO". Every other kind clears the picker.
                    if (cboDstk.Value != null && cboDstk.Value.ToString() != "")
                        break;
                    cboDstk.Value = "PSNO";
                    break;
                default:
                    cboDstk.Value = "";
                    break;
            }
            Refresh();
        }
    }
}
