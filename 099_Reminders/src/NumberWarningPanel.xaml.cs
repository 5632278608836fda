/*
 * Code-behind for a StackPanel that only loads its content from XAML and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using JalroTra;
   
namespace Reminders
{
    /// <summary>
    /// Interaction logic for NumberWarningPanel.xaml
    /// </summary>
    public partial class NumberWarningPanel : StackPanel
    {
        public NumberWarningPanel()
        {
            InitializeComponent();
        }
    }
}
