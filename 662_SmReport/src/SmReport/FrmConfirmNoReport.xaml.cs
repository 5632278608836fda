/*
 * Confirmation dialog whose title comes from the M_FAST_VER system variable and whose close button
 * starts focused. Each button stores a code in action, 1 for close (also the default) or 2 for
 * edit, and closes the form.
 */
using JalroTra;

namespace SmReport
{
    /// <summary>
    /// Interaction logic for FrmConfirmNoReport.xaml
    /// </summary>
    public partial class FrmConfirmNoReport : Form
    {
        public int action = 1;
        public FrmConfirmNoReport()
        {
            InitializeComponent();
            Title = StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString();
            BtnClose.Focus();
        }

        private void BtnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            action = 1;
            Close();     
        }

        private void BtnEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            action = 2;
            Close();
        }

    }
}
