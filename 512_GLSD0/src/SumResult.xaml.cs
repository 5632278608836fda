/*
 * A result form whose Loaded handler applies two number formats, read from system options, to two
 * groups of four text boxes; Escape or the cancel button closes it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using LorlaNor;

#region Class JalroTra 
using JalroTra;
#endregion

namespace GLSD0
{
    public partial class SumResult : Form
    {
        public SumResult()
        {
            InitializeComponent();
        }

        #region Event

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape closes the form; other keys are left unhandled.
            if (e.Key.Equals(Key.Escape)) Close();
        }

        #endregion

        #region Event Handlers
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            // Both format strings come from StartupBase.SysObj options.
            string setMa = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            string setRh = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() ?? "";

            // The chained assignment gives all four "_nt" boxes one shared format.
            txtdu_co_nt00.Format =
            txtdu_no_nt00.Format =
            txtdu_co_ntDN.Format =
            txtdu_no_ntDN.Format = 
            setMa;

            txtdu_co00.Format =
            txtdu_no00.Format =
            txtdu_coDN.Format =
           txtdu_noDN.Format =
           setRh;

           // Focus is queued at Background priority so it runs after the Loaded handler returns.
           Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { btnCancel.Focus(); } ));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
