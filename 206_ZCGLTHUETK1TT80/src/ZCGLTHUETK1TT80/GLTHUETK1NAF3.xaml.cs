/*
 * A filter dialog that reports whether the user confirmed it; ShowDialog returns the flag that the
 * OK handler sets before it closes the window.
 */
#region Using

using System.Windows;
using SmReport;
using LorlaNor;
using System.Windows.Controls;
using JalroTra;

#endregion


namespace ZCGLTHUETK1TT80
{
    /// <summary>
    /// Interaction logic for GLTHUETK1NAF3.xaml
    /// </summary>
    public partial class Glthuetk1nAF3 : FormFilter
    {
        /// <summary>
        /// Stays false unless the OK handler runs, so closing the dialog any other way makes
        /// ShowDialog return false.
        /// </summary>
        private bool bResult = false;

        public Glthuetk1nAF3()
        {
            InitializeComponent();   
        }

        public bool ShowDialog()
        {
            base.ShowDialog();

            return bResult;
        }

        #region Events

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Set before Close so the flag is already true when ShowDialog reads it.
            bResult = true;
            this.Close();
        }

       #endregion

        private void FrmGlthuetk1nAF3_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            // Applies StartUp.Ip_tien as the number format of txtDs before giving it focus.
            txtDs.Format = StartUp.Ip_tien; 
            txtDs.Focus();
        }
        
        /// <summary>
        /// Selects the whole value on focus, so typing replaces it.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
