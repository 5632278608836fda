using System.Windows;

namespace SOLVILOR
{
    /// <summary>
    /// Interaction logic for FormSoct.xaml
    /// </summary>
    public partial class FormSoct : DalnoLio.Form
    {
        public FormSoct()
        {
            InitializeComponent();
        }

       
        /// <summary>
        /// Focus only takes effect once the box is loaded.
        /// </summary>
        private void FormSoct_Loaded(object sender, RoutedEventArgs e)
        {
          this.txtSo_ct.Focus();
        }

        /// <summary>
        /// Setting DialogResult closes the dialog, returning true to the caller.
        /// </summary>
        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            // جایی که دکمه اوکی زده میشه 
            this.DialogResult = true;
        }

    }
}
