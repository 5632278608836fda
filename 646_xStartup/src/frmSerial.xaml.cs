/*
 * Shows a modal dialog bound to the default view of a caller-supplied table, and closes with
 * DialogResult true for OK or false for Cancel.
 */
using System.Data;

using System.Windows;
using System.Windows.Controls;

using JalroTra;

namespace xStartup
{
    /// <summary>
    /// Interaction logic for frmSerial.xaml
    /// </summary>
    public partial class frmSerial : Form
    {
        /// <summary>
        /// Must be assigned before the form loads, because Form_Loaded dereferences it.
        /// </summary>
        public DataTable dtBind;
        public frmSerial()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult=true;

            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;

            Close();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding the whole window's DataContext lets every control inside bind to the table's
            // rows.
            DataContext = dtBind.DefaultView;
        }
    }
}
