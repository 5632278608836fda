/*
 * Code-behind for a StackPanel that builds its content from XAML and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using JalroTra;

namespace Reminders
{
    /// <summary>
    /// Interaction logic for PoWarningPanel.xaml
    /// </summary>
    public partial class PoWarningPanel : StackPanel
    {
        public PoWarningPanel()
        {
            InitializeComponent();
        }
    }       
}
