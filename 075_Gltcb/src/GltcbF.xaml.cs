/*
 * Edits one row of a report template in a dialog. On load it reads the first row of the DataTable
 * set as DataContext, sets the kind to "1" when the row has an account (tk) and to "0" otherwise,
 * and remembers the original code. Refresh enables the inputs that match the kind and the
 * off-balance field, and runs on load and on every text change of either field. On OK the input
 * the kind does not use is cleared, the code and the account or formula are checked, and only then
 * is the result set and the window closed. A converter maps a decimal 1 to true for binding.
 */
using System.Data;
using System.Windows;
using System.Windows.Data;
using JalroTra;
using SmDefine;

namespace Gltcb
{
    /// <summary>
    ///     Interaction logic for GltcbF.xaml
    /// </summary>
    public partial class GltcbF
    {
        /// <summary>
        /// Callback the owner supplies to test a code; when it returns true, OK stops without
        /// closing.
        /// </summary>
        internal delegate bool ValidateCode(string ma_so);

        internal ValidateCode CodeIsExisted;
        /// <summary>
        /// Becomes true only when OK passes every check; ShowDialog returns it.
        /// </summary>
        bool bResult = false;
        private ActionTask _mode;
        DataTable _reportDataTemplate;
        private DataTable _reportTemplate = null;

        /// <summary>
        /// Code as loaded, so that in Edit mode the existence check runs only when the user has
        /// changed the code.
        /// </summary>
        private string OldCode = "";

        public GltcbF()
        {
            InitializeComponent();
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

        private void FrmGltcbF_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects the DataContext to be a DataTable with at least one row; a null or blank tk
            // means a formula row (kind 0), anything else an account row (kind 1).
            DataRow row = (DataContext as DataTable).Rows[0];
            if (row["tk"] is System.DBNull || row["tk"].ToString().Trim() == "")
                txtKind.Text = "0";
            else
                txtKind.Text = "1";
            OldCode = row["ma_so"].ToString();
            // Runs after txtKind is set so the enabled inputs match the loaded row.
            Refresh();
            txtStt.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The input that does not belong to the chosen kind is cleared before the checks, so a
            // stale account or formula is not kept.
            if (txtKind.Text == "0")
                txtTk.Text = "";
            else
                txtCach_tinh.Text = "";

            // && binds tighter than ||, so this reads: Add, or Edit with a changed code; editing
            // code 100 and leaving it 100 skips the lookup.
            if ((Mode == ActionTask.Add || Mode == ActionTask.Edit && OldCode != txtMa_so.Text)
                && CodeIsExisted != null)
            {
                if (CodeIsExisted(txtMa_so.Text))
                    return;
            }

            // An account row needs a non-blank account that also passes the box's own lost-focus
            // check.
            if (txtKind.Text == "1" && (txtTk.Text.Trim() == "" || !txtTk.CheckLostFocus()))
            {
                ExMessageBox.Show(2215, StartupBase.SysObj,
                                             "Chưa khai báo tài khoản!", "",
                                             MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // A formula is required only for formula rows that are in balance (txtNgoai_Bang is
            // "0").
            if (txtKind.Text == "0" && txtNgoai_Bang.Text == "0" && txtCach_tinh.Text.Trim() == "")
            {
                ExMessageBox.Show(2220, StartupBase.SysObj,
                                             "Chưa khai báo công thức!", "",
                                             MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return;
            }

            // CheckNorm works on a copy of the template table, and a false result keeps the dialog
            // open.
            if (txtKind.Text == "0" && !GltcbLoc.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
                return;

            bResult = true;
            Close();
        }

        /// <summary>
        /// Hides the base ShowDialog to report whether OK succeeded; closing the window any other
        /// way returns false.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Enter moves focus on from any CustomTextBox; other controls follow the base rule.
            if (sender is CustomTextBox)
                return true;

            return base.IsEnterToPassObject(sender);
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            // Shows the account name from the autocomplete's matched row, or clears it when there
            // is no match; an exception while reading the name only goes to debug output.
            AutoCompleteTextBox t=sender as AutoCompleteTextBox;
            if (t.RowResult == null)
            {
                lblTen_tk.Text = "";
            }
            else
            {

                    try
                    {
                        lblTen_tk.Text = t.RowResult["ten_tk"].ToString();
                    }
                    catch (System.Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine(ex.Message);
                    }
            }
        }

        /// <summary>
        /// The account input is enabled only for kind 1, the formula only for in-balance kind 0,
        /// and txtDorsarel_no only for in-balance kind 1.
        /// </summary>
        void Refresh()
        {
            txtTk.IsEnabled = txtKind.Text == "1";
            txtDorsarel_no.IsEnabled = txtKind.Text == "1" && txtNgoai_Bang.Text == "0";
            txtCach_tinh.IsEnabled = txtKind.Text == "0" && txtNgoai_Bang.Text == "0";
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

    /// <summary>
    /// Binds a decimal flag to a bool: 1 gives true, any other number or DBNull gives false; back,
    /// true becomes the int 1 and false the int 0.
    /// </summary>
    [ValueConversion(typeof(decimal), typeof(bool))]
    class KhongAmConvertor : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Don't return null from a value converter because it breaks the binding
            if (value is System.DBNull)
                return false;
            decimal N = (decimal)value;
            return (N == 1);
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? 1 : 0;
        }
    }
}
