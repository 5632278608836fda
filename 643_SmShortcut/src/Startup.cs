/*
 * Shows the shortcut dialog modally when the startup base runs this entry point.
 */
using System.Windows;
using JalroTra;
namespace SmShortcut
{
    class StartUp : StartupBase
    {
        public override void Run()
        {
            var wdw = new Window1();
            wdw.ShowDialog();
        }
    }
}
