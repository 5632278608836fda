/*
 * WPF dialog for editing one report line, bound through a DataTable in DataContext whose first row
 * supplies the original code. On load it remembers that code, picks a default kind and enables
 * only the fields that kind uses. OK validates the entry, clears fields the chosen kind ignores,
 * checks a kind "1" formula against ReportDataTemplate, then sets bResult and closes; ShowDialog
 * returns that flag. Callers set DataContext, Mode, ReportDataTemplate and optionally
 * CodeIsExisted before showing the dialog. A decimal-to-bool converter follows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalroTra;
using System.Windows.Markup;
using System.Windows.Ink;
using SmDefine;
using Infragistics.Windows.DataPresenter;

namespace GlqtttnTT80
{
    /// <summary>
    /// Interaction logic for GlqtttnTT28F.xaml
    /// </summary>
    public partial class GlqtttnTT156F : Form
    {
        private ActionTask _mode;
        private string _kind;
        /// <summary>
        /// Stays false unless OK passes every check, so closing the dialog any other way makes
        /// ShowDialog return false.
        /// </summary>
        private bool bResult = false;
        public GlqtttnTT156F()
        {
            InitializeComponent();
        }
        public ActionTask Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
            }
        }
        public string Kind
        {
            get
            {
                return _kind;
            }
            set
            {
                _kind = value;
            }
        }

        /// <summary>
        /// DataContext must be a DataTable with at least one row, or the cast or Rows[0] fails.
        /// </summary>
        private void FrmGlqtttnTT156F_Loaded(object sender, RoutedEventArgs e)
        {
            System.Data.DataTable dt = (DataContext as System.Data.DataTable);
            System.Data.DataRow dr = dt.Rows[0];
            OldCode = dr["ma_so"].ToString();

            // A blank kind becomes "1" when a formula is present and "2" otherwise; both inner
            // account branches give "2".
            if (txtKind.Text.Trim() == "")
            {
                if (txtCach_tinh.Text.Trim().Length == 0)
                    if (txtTk_no.Text.Length == 0 && txtTk_co.Text.Length == 0)
                        txtKind.Text = "2";
                    else
                        txtKind.Text = "2";
                else
                    txtKind.Text = "1";
            }

            // Applies the enable rules for the loaded kind once; the handler ignores its null
            // arguments.
            txtKind_TextChanged(null, null);
            txtTk_no_ValueChanged();
            txtTk_co_ValueChanged();
            txtStt.Focus();
        }
        System.Data.DataTable t;
        public System.Data.DataTable ReportDataTemplate
        {
            get { return t; }
            set { t = value; }
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtChi_tieu.Text.Trim()=="")
            {
                ExMessageBox.Show(1495, StartupBase.SysObj, "Chưa vào chỉ tiêu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtChi_tieu.Focus();
                return;
            }
            // Only kind "1" requires a formula at this point.
            switch (txtKind.Text)
            {
                case "1":
                    if (txtCach_tinh.Text.Trim() == "")
                    {
                        ExMessageBox.Show(1505, StartupBase.SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtCach_tinh.Focus();
                        return;
                    }
                    break;
            }

            // && binds tighter than ||, so the duplicate check runs for Add, or for Edit only when
            // the code differs from OldCode; a blank code or null delegate skips it.
            if ((Mode == ActionTask.Add || Mode == ActionTask.Edit && OldCode != txtMa_so.Text) && CodeIsExisted != null)
            {
                if (txtMa_so.Text.Trim() != "")
                    if (CodeIsExisted(txtMa_so.Text))
                    {
                        txtMa_so.Focus(); return;
                    }
            }

            // Example: kind "3" clears both accounts and the formula, kind "1" keeps only the
            // formula, and any other kind such as "2" keeps the accounts and clears the formula.
            if (txtKind.Text == "1" || txtKind.Text == "3")
            {
                txtTk_no.Text = "";
                txtTk_co.Text = "";
                if (txtKind.Text == "3")
                    txtCach_tinh.Text = "";
            }
            else
                txtCach_tinh.Text = "";

            // CheckNorm gets a copy of the template table, so ReportDataTemplate must be set
            // whenever kind is "1".
            if (txtKind.Text == "1" && !TemplateHelper.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
            {
                txtCach_tinh.Focus();
                return;
            }

            txtThu_tu.Text = txtThu_tu.Text.Trim();

            bResult = true;
            this.Close();
        }
        /// <summary>
        /// Blocks until the modal window closes, then reports whether OK succeeded.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        internal delegate bool ValidateCode(string ma_so);
        /// <summary>
        /// Returns true when the code already exists; OK then refocuses txtMa_so and keeps the
        /// dialog open.
        /// </summary>
        internal ValidateCode CodeIsExisted;
        private string OldCode = "";
        private void txtTk_co_ValueChanged()
        {
        }
        private void txtTk_no_ValueChanged()
        {
        }

        /// <summary>
        /// Enter moves focus onward from any CustomTextBox.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Up arrow always jumps to txtTk_co, whichever control has focus; other keys go to the
        /// base handler.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    txtTk_co.Focus();
                    e.Handled = true;
                    break;
                default:
                    base.OnKeyUp(e);
                    break;
            }
        }

        /// <summary>
        /// Kind "2" enables both account fields and kind "1" the formula; any other kind disables
        /// all three.
        /// </summary>
        private void txtKind_TextChanged(object sender, TextChangedEventArgs e)
        {
            txtTk_no.IsEnabled = txtKind.Text == "2";
            txtTk_no.IsReadOnly = txtKind.Text != "2";
            txtTk_co.IsEnabled = txtKind.Text == "2";
            txtCach_tinh.IsEnabled = txtKind.Text == "1";
        }
    }
    #region Converters
    /// <summary>
    /// Convert needs a boxed decimal and gives true only for 1; ConvertBack returns the int 1 or 0.
    /// </summary>
    [ValueConversion(typeof(decimal), typeof(bool))]
    class KhongAmConvertor : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            decimal a = (decimal)value;
            return a == 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? 1 : 0;
        }

        #endregion
    }
    #endregion
}
