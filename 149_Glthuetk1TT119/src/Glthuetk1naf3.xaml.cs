/*
 * A modal input form whose four numeric boxes get their display formats from StartUp when it
 * loads. Its ShowDialog reports whether the OK handler ran.
 */
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Windows.Interop;
using System.Runtime.Remoting.Messaging;
using SmReport;
using LorlaNor;
using Microsoft.Win32;
using SmErrorLib;

namespace Glthuetk1TT119
{
    /// <summary>
    /// Interaction logic for Glthuetk1nAF3.xaml
    /// </summary>
    public partial class Glthuetk1nAF3 : FormFilter
    {
        #region Contructor

        public Glthuetk1nAF3()
        {
            InitializeComponent();
        }
        #endregion

        #region public member

        #endregion

        #region member variable
        private bool bResult = false;
        #endregion

        #region public function
        /// <summary>
        /// Hides the base ShowDialog, so only calls made through this type return the flag; calls
        /// through a base reference get the base result.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            // Stays false when the window is closed any way other than the OK handler.
            return bResult;
        }
        #endregion

        #region event


        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bResult = true;
            this.Close();
        }

        private void FrmGlthuetk1nAF3_Loaded(object sender, RoutedEventArgs e)
        {
            // The two _nt boxes use the Ip_tien_nt format and the other two use Ip_tien.
            txtDs_nt.Format = txtThue_nt.Format = StartUp.Ip_tien_nt;
            txtDs.Format = txtThue.Format = StartUp.Ip_tien;

            txtDs.Focus();

        }

        /// <summary>
        /// Shared focus handler that selects all existing text, so typing replaces the number.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
        #endregion

        #region Private Function

        #endregion

    }
}
