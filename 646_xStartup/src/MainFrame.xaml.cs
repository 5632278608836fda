using System.Windows;
using System.Windows.Controls;

namespace xStartup
{
    /// <summary>
    /// Interaction logic for MainFrame.xaml
    /// </summary>
    public partial class MainFrame : Window
    {
        /// <summary>
        /// Pages are shown in FrameShow, and its navigation bar is hidden.
        /// </summary>
        public MainFrame()
        {
            InitializeComponent();
        }
    }
}
