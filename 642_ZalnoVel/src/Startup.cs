/*
 * Names the namespace, runs base startup, then shows App.win.
 */
using JalroTra;

namespace ZalnoVel
{
    class Startup : StartupBase
    {
        public override void Run()
        {
            Namespace = "ZalnoVel";
            base.Run();
            App.win.Show();
        }
    }
}
