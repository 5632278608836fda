/*
 * Progress window used by Exec during an export, centred on screen. Maximum and Value pass
 * straight through to its progress bar, and Exec sets them through the dispatcher.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace ElneRix
{
    /// <summary>
    /// Interaction logic for WaitWindow.xaml
    /// </summary>
    public partial class WaitWindow : JalroTra.Form
    {
        public WaitWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Lets the user drag the window from any point while the left button is held.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            this.DragMove();
        }
        public double Maximum
        {
            get { return this.pBar.Maximum; }
            set { this.pBar.Maximum = value; }
        }
        public double Value
        {
            get { return this.pBar.Value; }
            set { this.pBar.Value = value; }
        }
    }
}
