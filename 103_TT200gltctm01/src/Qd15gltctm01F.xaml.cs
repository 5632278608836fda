/*
 * A dialog for one row whose DataContext is set by StartUp before the dialog is shown. Its
 * ShowDialog reports whether OK was accepted. On OK it asks StartUp.IsExitsStt whether the entered
 * stt clashes with another row of the shared view; on a clash it shows a message and stays open.
 * Two binding converters follow: one maps a decimal 1 to true, the other inverts booleans.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SmDefine;
using SysLib;
using LorlaNor;
using JalroTra;
using System.Data.SqlClient;

namespace TT200gltctm01
{
    /// <summary>
    /// Interaction logic for Qd15gltctm01F.xaml
    /// </summary>
    public partial class Qd15gltctm01F : JalroTra.Form
    {
        private bool bResult = false;
        private DataTable _reportTemplate = null;
        private string OldCode = "";
        private ActionTask mode;
        private DataTable reportDataTemplate;
        public ActionTask Mode
        {
            get { return mode; }
            set { mode = value; }
        }
        public DataTable ReportDataTemplate
        {
            get { return reportDataTemplate; }
            set { reportDataTemplate = value; }
        }
        public Qd15gltctm01F()
        {
            InitializeComponent();
        }
        private void FrmQd15gltctm01F_Loaded(object sender, RoutedEventArgs e)
        {
            DataRowView r = this.DataContext as DataRowView;
            Refresh();
            txtStt.Focus();
        }

        /// <summary>
        /// bResult becomes true only when the stt check passes, so closing the window any other way
        /// reports cancel to the caller.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            
            if (StartUp.IsExitsStt(txtStt.nValue))
            {
                ExMessageBox.Show(15001, StartUp.SysObj, "Stt trống hoặc bị trùng, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                bResult = true;
                Close();
            }
        }

        /// <summary>
        /// Hides the base ShowDialog, blocks in the same way, and returns bResult instead of the
        /// window's nullable result. StartUp.F3 and F4 write to the database only when this returns
        /// true.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// Returns true for every CustomTextBox without consulting the base class; other senders
        /// get the base decision.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }

        private void Refresh()
        {
        }

        private void txtNgoai_Bang_TextChanged(object sender, TextChangedEventArgs e)
        {
            Refresh();
        }

        private void txtKind_TextChanged(object sender, TextChangedEventArgs e)
        {
            Refresh();
        }
    }
    [ValueConversion(typeof(decimal), typeof(bool))]
    class KhongAmConvertor : IValueConverter
    {
        /// <summary>
        /// Only a decimal exactly equal to 1 maps to true, so 0 and 2 both give false. DBNull gives
        /// false, and a non-decimal value makes the cast throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.DBNull) return false;
            decimal d = (decimal)value;
            return (d==1);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writes back a boxed int 1 or 0, not a decimal.
            return ((bool)value)?1:0; 
        }
    }
    [ValueConversion(typeof(bool), typeof(bool))]
    class BoolReverseonvertor : IValueConverter
    {
        /// <summary>
        /// Null or DBNull maps to false here but to true in ConvertBack. Any other value must be a
        /// bool for the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is System.DBNull) return false;
            bool b = (bool)value;
            return !b;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is System.DBNull) return true;
            bool b = (bool)value;
            return !b;
        }
    }
}
