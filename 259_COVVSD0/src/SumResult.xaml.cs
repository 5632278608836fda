/*
 * A result window that shows debit and credit totals. On load it takes its number formats from the
 * shared system options. The _nt00 fields use the M_IP_TIEN_NT option and the other two use
 * M_IP_TIEN. Escape or the cancel button closes it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using LorlaNor;

namespace COVVSD0
{
    /// <summary>
    /// Interaction logic for SumResult.xaml
    /// </summary>
    public partial class SumResult : JalroTra.Form
    {
        #region Contructor
        public SumResult()
        {
            InitializeComponent();
        }
        #endregion

        #region Private Events
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) Close();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);

            // Both _nt00 fields share one format taken from the M_IP_TIEN_NT option.
            txtdu_co_nt00.Format = txtdu_no_nt00.Format = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            txtdu_co00.Format = txtdu_no00.Format = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() ?? "";
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
