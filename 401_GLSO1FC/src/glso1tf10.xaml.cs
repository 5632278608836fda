/*
 * Filter dialog that, on OK, stores txtSc's text in StartUp.LoaiSc and sets DialogResult to true,
 * which closes it. On load, focus moves to rdoSc. Numeric boxes select their whole text when
 * focused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Windows.Interop;
using JalroTra;
using System.Windows.Threading;
using SmReport;

namespace GLSO1FC
{
    /// <summary>
    /// Interaction logic for glso1tf10.xaml
    /// </summary>
    public partial class GLSO1FCF10 : FormFilter
    {
        
        public GLSO1FCF10()
        {
            InitializeComponent();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.LoaiSc = txtSc.Text;
            DialogResult = true;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Background priority delays the focus call until queued layout and render work has
            // run, so the control can take focus.
            Dispatcher.BeginInvoke(new Action(() => { rdoSc.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            var numericBox = sender as NumericTextBox;
            numericBox.SelectAll();            
        }

    }
}
