/*
 * A modal prompt that asks for a year. The editor starts at the current year and has focus. Its
 * whole text is selected each time it gets focus. OK stores the value in StartUp.year and closes
 * the dialog with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using System.Windows.Threading;


namespace ZCCOLS
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc
    {
        public FrmLoc()
        {
            this.InitializeComponent();


            LorlaNor.SysFunc.LoadIcon(this);

            TxtYear.Value = System.DateTime.Now.Year;

            TxtYear.Focus();
        }

        private void TxtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher, so the selection runs after the focus event has finished
            // rather than inside it. A length of Text.Length plus one covers the whole text.
            Dispatcher.BeginInvoke(new Action(delegate
            {
                if (sender is XamMaskedEditor)
                {
                    XamMaskedEditor txtMaspx = (XamMaskedEditor)sender;
                    txtMaspx.SelectionStart = 0;
                    txtMaspx.SelectionLength = Convert.ToInt32(txtMaspx.Text.Length) + 1;
                }
            }));

        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // An empty editor yields DBNull, which is stored as 0. StartUp.Run reads 0 as no year
            // filter.
            StartUp.year =  TxtYear.Value == DBNull.Value?0: (int)TxtYear.Value;
            DialogResult = true;
        }
    }
}
