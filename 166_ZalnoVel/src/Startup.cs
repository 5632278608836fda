/*
 * Sets the namespace for the base startup routine, runs it, and then shows the hidden main window.
 */
using SmReport;
using JalroTra;
using SmErrorLib;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ZalnoVel
{
    class Startup :StartupBase
    {
        public override void Run()
        {
            Namespace = "ZalnoVel";
            base.Run();
            App.win.Show();

        }
    }
}
