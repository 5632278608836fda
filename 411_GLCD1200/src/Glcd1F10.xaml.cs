/*
 * Filter dialog that, on OK, copies txtSc's text into the shared StartUp.LoaiSc and closes with a
 * true DialogResult. On load it moves focus to rdoSc, and numeric boxes select their whole text
 * when focused.
 */
using System;
using SmReport;
using System.Windows;
using System.Windows.Controls;
using JalroTra;

namespace Glcd1200
{
    public partial class Glcd1F10 : SmReport.FormFilter
    {
        #region Global Variables

        #endregion Global Variables

        #region Initialization and Loading

        public Glcd1F10()
        {
            InitializeComponent();
        }
        #endregion Initialization and Loading

        #region Loaded, Okeyed, Closing
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.LoaiSc = txtSc.Text;
            this.DialogResult = true;

        }
        #endregion Loaded, Okeyed, Closing
        #region Control events

        #endregion
        #region Methods
        #endregion
        #region Common textBoxes and textDate Events
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is queued at Background priority, so it runs only after the dispatcher has
            // finished higher-priority loading and layout work for the window.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                rdoSc.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            // The sender must be a NumericTextBox, because the as-cast gives null for any other
            // control and SelectAll would then throw.
            JalroTra.NumericTextBox txt = sender as JalroTra.NumericTextBox;
            txt.SelectAll();
        }
    }
    #endregion
}
