/*
 * Small filter dialog: on load it moves focus to rdoSc, OK copies txtSc's text into StartUp.LoaiSc
 * and closes with a true dialog result, and numeric boxes select their whole text when focused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SmReport;
using JalroTra;
using Infragistics.Windows.Editors;

namespace Glcd199
{
    public partial class Glcd1F10 : FormFilter
    {
        public Glcd1F10()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.LoaiSc = txtSc.Text;

            DialogResult = true;   // Trở lại form chính
        }
        
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority so the focus call runs after the load pass has
            // finished and the control can take focus.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                rdoSc.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);

        }
        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            // The handler is meant for NumericTextBox senders; the as-cast gives null for any
            // other control.
            NumericTextBox text = (sender as NumericTextBox);
            text.SelectAll();
        }
    }
}
