/*
 * Filter dialog that StartUp.Run shows before the browse opens, with isClose telling Run whether
 * to go on. OK sets isClose false and only hides the window, so txtloai can still be read after
 * ShowDialog returns. Cancel sets it true. Any other way of closing leaves the initial true, which
 * Run treats as cancel.
 */
using System.Windows;
using JalroTra;
using SmReport;
using LorlaNor;

namespace Arnhkh
{
    /// <summary>
    /// Interaction logic for ArnhkhLoc.xaml
    /// </summary>
    public partial class ArnhkhLoc : FormFilter
    {
        public bool isClose = true;

        public ArnhkhLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }
        private void FrmArnhkhLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtloai.Focus();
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
    }
}
