/*
 * Code-behind for a StackPanel whose content comes only from XAML, with no logic here.
 */
using System.Windows;
using System.Windows.Controls;
using JalroTra;

namespace Reminders
{
    /// <summary>
    /// Interaction logic for PrintWarningPanel.xaml
    /// </summary>
    public partial class PrintWarningPanel : StackPanel
    {
        public PrintWarningPanel()
        {
            InitializeComponent();
        }
    }
}
