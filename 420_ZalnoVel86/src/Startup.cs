/*
 * Sets the shared namespace, makes the hidden App.win the main window, runs the base startup, then
 * shows it.
 */
namespace ZalnoVel86
{
    internal class Startup : JalroTra.StartupBase
    {
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "ZalnoVel86";
            System.Windows.Application.Current.MainWindow = App.win;
            base.Run();
            App.win.Show();
        }
    }
}
