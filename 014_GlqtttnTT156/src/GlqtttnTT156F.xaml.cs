using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JalroTra;
using SmDefine;

namespace GlqtttnTT156
{
    /// <summary>
    /// Edit window of one template line (dmmaubcct) for the three filter windows' "Sửa mẫu" list:
    /// edits the one-row copy passed as DataContext; ShowDialog is true only after OK passed its
    /// checks, and the caller then saves the line. Written after the family's GlqtttnTT156F
    /// (344_GlqtttnTT80, GlqtttnTT28F.xaml).
    /// </summary>
    public partial class GlqtttnTT156F : Form
    {
        private ActionTask _mode;
        private bool bResult = false;
        private string OldCode = "";

        public GlqtttnTT156F()
        {
            InitializeComponent();
        }

        public ActionTask Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// The whole template, against which a formula (kind 1) is checked.
        /// </summary>
        public DataTable ReportDataTemplate { get; set; }

        /// <summary>
        /// Returns true when the code already exists (the caller shows the message).
        /// </summary>
        internal delegate bool ValidateCode(string ma_so);
        internal ValidateCode CodeIsExisted;

        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlqtttnTT156F_Loaded(object sender, RoutedEventArgs e)
        {
            DataRow dr = (DataContext as DataTable).Rows[0];
            OldCode = dr["ma_so"].ToString();

            // A blank kind is inferred: a formula gives 1, accounts or nothing give 2.
            if (txtKind.Text.Trim() == "")
            {
                if (txtCach_tinh.Text.Trim().Length == 0)
                    txtKind.Text = "2";
                else
                    txtKind.Text = "1";
            }
            txtKind_TextChanged(null, null);
            txtStt.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtChi_tieu.Text.Trim() == "")
            {
                ExMessageBox.Show(1495, StartupBase.SysObj, "Chưa vào chỉ tiêu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtChi_tieu.Focus();
                return;
            }
            if (txtKind.Text == "1" && txtCach_tinh.Text.Trim() == "")
            {
                ExMessageBox.Show(1505, StartupBase.SysObj, "Chưa khai báo công thức!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCach_tinh.Focus();
                return;
            }

            // The code is checked on add, or on edit when it changed.
            if ((Mode == ActionTask.Add || Mode == ActionTask.Edit && OldCode != txtMa_so.Text) && CodeIsExisted != null)
            {
                if (txtMa_so.Text.Trim() != "" && CodeIsExisted(txtMa_so.Text))
                {
                    txtMa_so.Focus();
                    return;
                }
            }

            // Clears the fields the kind does not use.
            if (txtKind.Text == "1" || txtKind.Text == "3")
            {
                txtTk_no.Text = "";
                txtTk_co.Text = "";
                if (txtKind.Text == "3")
                    txtCach_tinh.Text = "";
            }
            else
                txtCach_tinh.Text = "";

            if (txtKind.Text == "1" && ReportDataTemplate != null
                && !GlqtttnTT156Loc.CheckNorm(ReportDataTemplate.Copy(), txtCach_tinh.Text, true))
            {
                txtCach_tinh.Focus();
                return;
            }

            txtThu_tu.Text = txtThu_tu.Text.Trim();
            bResult = true;
            Close();
        }

        /// <summary>
        /// Only kind 2 edits the accounts, and only kind 1 edits the formula.
        /// </summary>
        private void txtKind_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtTk_no == null || txtTk_co == null || txtCach_tinh == null)
                return;
            txtTk_no.IsEnabled = txtKind.Text == "2";
            txtTk_co.IsEnabled = txtKind.Text == "2";
            txtCach_tinh.IsEnabled = txtKind.Text == "1";
        }
    }

    [ValueConversion(typeof(decimal), typeof(bool))]
    class KhongAmConvertor : IValueConverter
    {
        /// <summary>
        /// Only 1 shows as checked; ConvertBack gives 1 or 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value is DBNull)
                return false;
            return System.Convert.ToDecimal(value) == 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? 1 : 0;
        }
    }
}
