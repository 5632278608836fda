/*
 * Dialog window bound to the shared StartupBase.SysObj that reports through isClose whether the
 * user confirmed. OK hides the window so the caller can still read from it, while Cancel closes
 * it.
 */
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using SmReport;

namespace Conhphi
{
    /// <summary>
    /// Interaction logic for ConhphiLoc.xaml
    /// </summary>
    public partial class ConhphiLoc : FormFilter
    {
        
        #region "Constructor"

        public ConhphiLoc()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        #endregion

        #region "Declaration"

        /// <summary>
        /// Stays true unless OK was pressed, so a caller checks it after the window goes away to
        /// tell confirm from cancel.
        /// </summary>
        public bool isClose = true;

        #endregion

        #region event
        private void FrmConhphiLoc_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtloai.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isClose = false;
            this.Hide();
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }
        #endregion
    }
}
