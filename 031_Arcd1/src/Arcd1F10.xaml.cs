using System.Windows;
using JalroTra;
using SmReport;

namespace Arcd1
{
    /// <summary>
    /// Sort dialog (F11 in the browse): group levels, sort order and amount ranges, bound to the
    /// StartUp's DataOption row that the caller sets as DataContext.
    /// </summary>
    public partial class Arcd1F10 : FormFilter
    {
        public Arcd1F10()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ConfirmGridView_Loaded(object sender, RoutedEventArgs e)
        {
            txtGrp1.Focus();
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
