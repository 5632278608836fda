using System.Windows;
using JalroTra;

namespace SmOptions
{
    /// <summary>
    /// Edits one option's value in a CustomTextBox that takes the option's FormatType and
    /// InputMask; OK closes with DialogResult true and the new value in txtValue.
    /// </summary>
    public partial class FrmEditOption : Form
    {
        public FrmEditOption(Option option)
        {
            InitializeComponent();
            lblDescript.Text = StartupBase.M_LAN.Equals("V") ? option.Descript : option.Descript2;
            txtValue.Format = option.FormatType ?? "";
            txtValue.InputMask = option.InputMask ?? "";
            txtValue.Text = option.Value ?? "";
            txtValue.OldValue = option.Value;
            txtValue.Focus();
        }

        private void btnOkCancel_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnOkCancel_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
